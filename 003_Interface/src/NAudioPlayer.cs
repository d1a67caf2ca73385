/*
 * Plays one MP3 or WAV file at a time through NAudio, using a path set beforehand by SetFilePath.
 * PlayAudio releases any previous output, reader and file stream before opening new ones. When the
 * output device reports a stop, the event is relayed as SoundStopped and the same resources are
 * released.
 */
using UnityEngine;
using NAudio;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using System.IO;
using NaughtyAttributes;

public class NAudioPlayer : MonoBehaviour
{

    private FileStream fs;
    private WaveStream fileReader;
    private WaveOutEvent waveOut;
    public bool isPlaying;

    private string filePath = "";

    /// <summary>
    /// StopAudio unsubscribes before stopping, so a manual stop does not raise this; only a stop
    /// reported by the output device does.
    /// </summary>
    public event System.EventHandler SoundStopped;

    protected virtual void OnSoundStopped(System.EventArgs e)
    {
        SoundStopped?.Invoke(this, e);
    }

    public string GetFileName()
    {
        // Takes the text after the last backslash; a path with only forward slashes comes back
        // whole, since LastIndexOf returns -1 and the substring starts at 0.
        if (filePath != "")
            return filePath.Substring(filePath.LastIndexOf('\\') + 1);
        return "";
    }

    public void SetFilePath(string path)
    {
        filePath = path;
    }

    [Button]
    public void PlayAudio()
    {
        if (filePath != "")
        {
            if (waveOut != null)
            {
                // The replaced player's stop must not reach the handler, which would stop the new one.
                waveOut.PlaybackStopped -= WaveOut_PlaybackStopped;
                waveOut.Dispose();
            }
            if (fileReader != null)
                fileReader.Dispose();
            if (fs != null)
                fs.Dispose();
            fs = File.OpenRead(filePath);
            // The extension check ignores case; any path not ending in mp3 is read as WAV.
            if(filePath.ToLower().EndsWith("mp3"))
                fileReader = new Mp3FileReader(fs);
            else
                fileReader = new WaveFileReader(fs);

            waveOut = new WaveOutEvent();
            waveOut.Init(fileReader);
            waveOut.Play();
            // Earlier subscriptions are removed before disposal, so only the current output
            // reports back here.
            waveOut.PlaybackStopped += WaveOut_PlaybackStopped;
            isPlaying = true;
        }
    }

    private void WaveOut_PlaybackStopped(object sender, StoppedEventArgs e)
    {
        // Handlers run while isPlaying is still true; StopAudio then unsubscribes and releases the
        // output, reader and stream.
        OnSoundStopped(e);
        isPlaying = false;
        StopAudio();
    }

    [Button]
    public void StopAudio()
    {
        try
        {
            if(waveOut != null)
                waveOut.PlaybackStopped -= WaveOut_PlaybackStopped;
        }
        catch(System.Exception)
        {

        }
        if (waveOut != null)
            waveOut.Stop();
        if (waveOut != null)
            waveOut.Dispose();
        if (fileReader != null)
            fileReader.Dispose();
        if (fs != null)
            fs.Close();
        if (fs != null)
            fs.Dispose();
        isPlaying = false;
    }
    /// <summary>
    /// Releases the same resources as StopAudio, in the same order, when the component is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (waveOut != null)
            waveOut.Stop();
        if (waveOut != null)
            waveOut.Dispose();
        if (fileReader != null)
            fileReader.Dispose();
        if (fs != null)
            fs.Close();
        if (fs != null)
            fs.Dispose();
    }
}

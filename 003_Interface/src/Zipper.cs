using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using GILES;
using NaughtyAttributes;
using System;

/// <summary>
/// Zip compression helpers using SharpZipLib
/// </summary>
public class Zipper : pb_MonoBehaviourSingleton<Zipper>
{

    /// <summary>
    /// Compresses the file
    /// </summary>
    /// <param name="file">file string path with file extension</param>
    public void Compress(string file)
    {
        try
        {
            // Writes beside the source as name.zip, replacing any existing file of that name.
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(file + ".zip")))
            {
                // Level 8 on SharpZipLib's 0 to 9 scale.
                zipStream.SetLevel(8);
                byte[] buffer = new byte[4096];
                // The entry keeps only the file name, so extraction puts the file next to the zip.
                ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                entry.DateTime = DateTime.Now;
                zipStream.PutNextEntry(entry);
                using (FileStream fs = File.OpenRead(file))
                {
                    int sourceBytes;
                    do
                    {
                        // The final zero-length read writes nothing and ends the loop.
                        sourceBytes = fs.Read(buffer, 0, buffer.Length);
                        zipStream.Write(buffer, 0, sourceBytes);
                    } while (sourceBytes > 0);
                }
                // Finish writes the zip central directory; without it the archive cannot be read.
                zipStream.Finish();
                zipStream.Close();
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so callers cannot tell that compression failed.
            Debug.LogError(string.Format("Exception during processing {0}", ex));
            // No need to rethrow the exception as for our purposes its handled.
        }
    }

    /// <summary>
    /// decompress your file on given path, overwrites silently!
    /// </summary>
    /// <param name="file">your file path</param>
    public void Decompress(string file)
    {
        FastZip fz = new FastZip();
        // Extracts into the zip's own folder; a null filter extracts every entry.
        fz.ExtractZip(file, Path.GetDirectoryName(file), null); //silently overrides ... might be shocking but no failsafe provided for this
    }

    [Button]
    void CompressTest()
    {
        Compress(@"E:\Munka\vrtanoda\Assets\StreamingAssets\cube.fbx");
    }

    [Button]
    void DecompressTest()
    {
        Decompress(@"E:\Munka\vrtanoda\Assets\StreamingAssets\cube.fbx.zip");
    }
}

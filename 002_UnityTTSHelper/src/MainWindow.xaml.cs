/*
 * A command-line text-to-speech tool. The constructor first copies any OneCore voice tokens that
 * are missing into the classic Speech token keys, in both the 32-bit and 64-bit registry views. It
 * then either prints the installed voice languages or speaks the remaining arguments, to the
 * default audio device or to output.wav. Flags are checked in a fixed order: -debug, then -L or -l
 * with a culture, then -s, then the text. The process always exits from the constructor, with code
 * 0 on success or -2 on any exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;

namespace UnityTTSHelper
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor after registry setup; GetLanguageList depends on it being
        /// set.
        /// </summary>
        private SpeechSynthesizer synthesizer;
        /// <summary>
        /// Set by a leading -debug flag; makes SetUpRegistry show message boxes with its progress
        /// and errors.
        /// </summary>
        private bool debug = false;

        /// <summary>
        /// Never returns normally, because every path ends in Environment.Exit, so the window is
        /// never shown.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                List<string> arguments = Environment.GetCommandLineArgs().ToList();
                // Drops the executable path so only the user's arguments remain.
                arguments.RemoveAt(0);
                string text = string.Join(" ", arguments);
                if (text.StartsWith("-debug"))
                {
                    debug = true;
                    arguments.RemoveAt(0);
                    text = string.Join(" ", arguments);
                }

                // Runs before the synthesizer is created, so any tokens it copies are already in
                // place when voices are listed. A failure only prints a warning and speech still
                // proceeds.
                if (!SetUpRegistry())
                {
                    Console.Error.WriteLine("WARNING: Failed to setup voices! Not running as admin?");
                }

                synthesizer = new SpeechSynthesizer();
                synthesizer.SetOutputToDefaultAudioDevice();
                // Prints the semicolon-separated cultures and exits without speaking.
                if (text.StartsWith("-L"))
                {
                    Console.Write(GetLanguageList());
                    Environment.Exit(0);
                }
                // The culture must be the next argument. Example: "-l en-US hello world" gives
                // arguments[1] = "en-US", and the two removals leave "hello world". If no voice
                // matches the culture, the default voice is kept.
                if (text.StartsWith("-l"))
                {
                    string culture = arguments[1];
                    arguments.RemoveAt(0);
                    arguments.RemoveAt(0);
                    text = string.Join(" ", arguments);
                    var voices = synthesizer.GetInstalledVoices(new CultureInfo(culture));
                    if (voices != null && voices.Count > 0)
                    {
                        synthesizer.SelectVoice(voices[0].VoiceInfo.Name);
                    }
                }

                bool saveToWav = false;
                // Must come after any -l pair; the flag is removed so it is not spoken.
                if (text.StartsWith("-s"))
                {
                    arguments.RemoveAt(0);
                    text = string.Join(" ", arguments);
                    saveToWav = true;
                }

                if (saveToWav)
                {
                    // Relative path, so the file is written in the current working directory
                    // instead of playing aloud.
                    synthesizer.SetOutputToWaveFile("output.wav");
                }

                // Blocks until the whole text has been spoken or written.
                synthesizer.Speak(text);
            }
            catch (Exception)
            {
                // Any failure, including a bad culture name or a missing culture argument, ends
                // the process with -2.
                Environment.Exit(-2);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Lists the cultures of enabled voices only, without duplicates and in first-seen order.
        /// For example, two English voices and one German voice give "en-US;de-DE", and no enabled
        /// voices give an empty string.
        /// </summary>
        private string GetLanguageList()
        {
            List<string> languageList = new List<string>();

            foreach (var voice in synthesizer.GetInstalledVoices())
            {
                if (voice.Enabled)
                {
                    string lang = voice.VoiceInfo.Culture.ToString();
                    if (!languageList.Contains(lang))
                    {
                        languageList.Add(lang);
                    }
                }
            }

            return string.Join(";", languageList);
        }

        /// <summary>
        /// Returns true when there is nothing to copy or when the copy completes, and false on any
        /// exception.
        /// </summary>
        private bool SetUpRegistry()
        {
            try
            {
                // Both views are opened so that 32-bit and 64-bit Speech clients each find the
                // voices.
                var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                var speechx64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\SPEECH\Voices\Tokens", true);
                var speechx32 = root.OpenSubKey(@"SOFTWARE\Microsoft\Speech\Voices\Tokens", true);
                // Opened read-only in the default view; this is only the copy source.
                var oneCoreDefinition = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Speech_OneCore\Voices\Tokens");

                var currentlyInstalledx64 = speechx64?.GetSubKeyNames();
                var currentlyInstalledx32 = speechx32?.GetSubKeyNames();
                var installable = oneCoreDefinition?.GetSubKeyNames();

                // No OneCore tokens means there is nothing to copy, which counts as success.
                if (installable == null)
                {
                    return true;
                }

                if (debug)
                {
                    MessageBox.Show($"currentlyInstalled != null : {currentlyInstalledx32 != null}");
                    foreach (var installed in currentlyInstalledx32 ?? new string[0])
                    {
                        MessageBox.Show(installed);
                    }
                }

                foreach (var installedVoice in installable)
                {
                    // If the classic key could not be opened, this view is skipped entirely.
                    if (currentlyInstalledx32 != null && !currentlyInstalledx32.Contains(installedVoice))
                    {
                        var voiceKey = speechx32.CreateSubKey(installedVoice, true);
                        if (debug)
                        {
                            MessageBox.Show("Copy " + installedVoice + " to x32");
                        }

                        // Values stored directly on the OneCore Tokens key go onto the classic
                        // Tokens key, not onto the voice key, and this repeats for each copied
                        // voice.
                        foreach (var v in oneCoreDefinition.GetValueNames())
                        {
                            speechx32.SetValue(v, oneCoreDefinition.GetValue(v));
                        }

                        var oneCoreVoice = oneCoreDefinition.OpenSubKey(installedVoice);
                        if (oneCoreVoice != null)
                        {
                            foreach (var v in oneCoreVoice.GetValueNames())
                            {
                                voiceKey?.SetValue(v, oneCoreVoice.GetValue(v));
                            }
                        }
                        var oneCoreAttributes = oneCoreDefinition.OpenSubKey(installedVoice + @"\Attributes");
                        if (oneCoreAttributes != null)
                        {
                            // Reopens the new voice key with write access so the Attributes subkey
                            // can be created under it.
                            var attributesKey = speechx32.OpenSubKey(installedVoice, true)?.CreateSubKey("Attributes", true);
                            foreach (var v in oneCoreAttributes.GetValueNames())
                            {
                                attributesKey?.SetValue(v, oneCoreAttributes.GetValue(v));
                            }
                        }
                    }

                    // Same steps for the 64-bit view, so a voice may be copied to one view and not
                    // the other, depending on what each view already holds.
                    if (currentlyInstalledx64 != null && !currentlyInstalledx64.Contains(installedVoice))
                    {
                        var voiceKey = speechx64.CreateSubKey(installedVoice, true);
                        if (debug)
                        {
                            MessageBox.Show("Copy " + installedVoice + " to x64");
                        }

                        foreach (var v in oneCoreDefinition.GetValueNames())
                        {
                            speechx64.SetValue(v, oneCoreDefinition.GetValue(v));
                        }
                        var oneCoreVoice = oneCoreDefinition.OpenSubKey(installedVoice);
                        if (oneCoreVoice != null)
                        {
                            foreach (var v in oneCoreVoice.GetValueNames())
                            {
                                voiceKey?.SetValue(v, oneCoreVoice.GetValue(v));
                            }
                        }
                        var oneCoreAttributes = oneCoreDefinition.OpenSubKey(installedVoice + @"\Attributes");
                        if (oneCoreAttributes != null)
                        {
                            var attributesKey = speechx64.OpenSubKey(installedVoice, true)?.CreateSubKey("Attributes", true);
                            foreach (var v in oneCoreAttributes.GetValueNames())
                            {
                                attributesKey?.SetValue(v, oneCoreAttributes.GetValue(v));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (debug)
                {
                    MessageBox.Show(e.Message);
                }
                // The constructor turns this into a warning on standard error.
                return false;
            }
            return true;
        }
    }
}

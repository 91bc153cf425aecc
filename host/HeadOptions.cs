/*
 * Holds the console head's device settings and parses them from command-line words. Parse walks
 * the words once, and options that take a value consume the next word through the local Value,
 * which throws when no word is left. Storage and Camera are made absolute paths, and Keystore is
 * derived from Storage by swapping the extension.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dashboards.Host
{
    /// <summary>The console head's options: what the phone is (screen, storage, camera, network).</summary>
    public class HeadOptions
    {
        public const string Usage = "options: --screen phone|tablet  --landscape  --storage FILE  --camera IMAGEFILE  --allow-http  --deny-camera  --ssid NAME";

        public bool Tablet { get; set; }
        public bool Landscape { get; set; }
        /// <summary>
        /// Resolved against the current directory when the options object is created.
        /// </summary>
        public string Storage { get; set; } = Path.GetFullPath("dashboards-properties.json");
        /// <summary>
        /// Computed on each read, so it follows a later change to Storage. For example,
        /// /data/p.json gives /data/p.keystore.
        /// </summary>
        public string Keystore => Path.ChangeExtension(Storage, ".keystore");
        public string Camera { get; set; }
        public bool AllowHttp { get; set; }
        public bool DenyCamera { get; set; }
        public string Ssid { get; set; } = "<unknown ssid>";

        /// <summary>Parses the options; other words go to <paramref name="rest"/> (an error when it is null).</summary>
        public static HeadOptions Parse(string[] args, List<string> rest = null)
        {
            var options = new HeadOptions();
            for (int i = 0; i < args.Length; i++)
            {
                // Pre-increments i, so the loop does not treat the consumed value as an option. A
                // value-taking option given as the last word throws.
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value. {Usage}");
                switch (args[i])
                {
                    case "--screen":
                        string screen = Value();
                        if (screen != "phone" && screen != "tablet")
                            throw new ArgumentException($"--screen phone|tablet, not {screen}");
                        options.Tablet = screen == "tablet";
                        break;
                    case "--landscape": options.Landscape = true; break;
                    case "--storage": options.Storage = Path.GetFullPath(Value()); break;
                    case "--camera": options.Camera = Path.GetFullPath(Value()); break;
                    case "--allow-http": options.AllowHttp = true; break;
                    case "--deny-camera": options.DenyCamera = true; break;
                    case "--ssid": options.Ssid = Value(); break;
                    default:
                        // An unknown word starting with -- is always an error. Other words are
                        // collected in rest, or rejected when no list is given.
                        if (rest == null || args[i].StartsWith("--"))
                            throw new ArgumentException($"unknown option {args[i]}. {Usage}");
                        rest.Add(args[i]);
                        break;
                }
            }
            return options;
        }
    }
}

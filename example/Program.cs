/*
 * Runs the player as a console program: sets the data folder, starts a web server whose address
 * goes to Scenes, and reads standard input on a background thread into a queue. Each pass of the
 * main loop runs one waiting command or, when none is waiting, one paced frame. The loop ends on
 * the quit command, on Player.HasQuit, or once input has closed and every queued line has run.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Stubs;
using UnityEngine;

namespace Example
{
    // Example.exe [scene]: plays scene 0 (or the one given, as the editor's Play does) and reads typed commands.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Player.DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WukongEnergy");
            using (WebServer server = new WebServer(Scenes.AesKey))
            {
                Scenes.ServerUrl = server.Url;
                BlockingCollection<string> lines = new BlockingCollection<string>();
                Thread reader = new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                    // IsCompleted turns true only after this call and once the queue is empty, so
                    // lines already read still run.
                    lines.CompleteAdding();
                });
                // Background, so a ReadLine still waiting does not keep the process alive after
                // Main returns.
                reader.IsBackground = true;
                reader.Start();
                Host.Paced = true;
                Host.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Host.Frame(); // the scene's first frame (its Start) comes before any input
                while (!Player.HasQuit && !lines.IsCompleted)
                {
                    string line;
                    // TryTake does not wait, so frames keep running while nothing is typed.
                    if (!lines.TryTake(out line))
                    {
                        Host.Frame();
                    }
                    else if (!Host.Run(line))
                    {
                        break;
                    }
                }
            }
            return 0;
        }
    }
}

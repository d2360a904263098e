/*
 * Links two pseudo-terminals through a socat process so a test can serve on one end and talk on
 * the other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace BrameRio.Tests
{
    /// <summary>
    /// A serial line of two linked pseudo-terminals made by socat; ended with Dispose.
    /// </summary>
    public sealed class LiniaSzeregowa : IDisposable
    {
        private readonly Process socat;

        public LiniaSzeregowa()
        {
            // The GUID without hyphens keeps apart the paths of lines made at the same time.
            string nazwa = Path.Combine(Path.GetTempPath(), "sk3-" + Guid.NewGuid().ToString("N"));
            KoniecA = nazwa + "-A";
            KoniecB = nazwa + "-B";
            socat = Process.Start("socat", $"pty,raw,echo=0,link={KoniecA} pty,raw,echo=0,link={KoniecB}");
            // Waits until socat has made both links, at most 100 × 50 ms = 5 s.
            for (int i = 0; i < 100 && !(File.Exists(KoniecA) && File.Exists(KoniecB)); i++)
                Thread.Sleep(50);
        }

        public string KoniecA { get; }

        public string KoniecB { get; }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }
}

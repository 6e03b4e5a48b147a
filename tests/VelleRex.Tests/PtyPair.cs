/*
 * Runs socat as a child process to join two raw pseudo-terminals, whose links sit in a fresh temp
 * folder, and waits for both links before returning. Dispose stops socat, then deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace VelleRex.Tests
{
    /// <summary>
    /// A virtual null-modem cable: socat joins two pseudo-terminals, linked as A and B in a
    /// temporary folder.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly string strDir;
        private readonly Process socat;

        public PtyPair()
        {
            strDir = Directory.CreateTempSubdirectory("vellerex").FullName;
            A = Path.Combine(strDir, "A");
            B = Path.Combine(strDir, "B");
            socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            // Stderr is redirected and drained by an empty handler so socat's -d -d messages
            // cannot fill the pipe and stall it.
            socat.ErrorDataReceived += (s, e) => { };
            socat.BeginErrorReadLine();
            // Polls up to 100 times at 50 ms, about five seconds in all.
            for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++)
                Thread.Sleep(50);
            if (!File.Exists(A) || !File.Exists(B))
                throw new InvalidOperationException("socat made no pty pair");
        }

        public string A { get; }

        public string B { get; }

        public void Dispose()
        {
            // Killing socat first closes both pseudo-terminals before their folder is removed.
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(strDir, true);
        }
    }
}

/*
 * Plays the built Snake.dll under script, so the game gets a pseudo-terminal, then drives it by
 * writing keys and reading its output. Each test makes a Game, which creates a temp folder, may
 * seed a score file there, starts the process and copies its output into a shared buffer from a
 * background task. WaitFor reads that buffer forward through a cursor, so a test's waits must
 * follow the order in which the game prints the texts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Snake.Tests
{
    /// <summary>
    /// Plays the built game as a user does, in a pseudo-terminal made by script, since the game
    /// reads its keys from a real console.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// ANSI escape sequences that an xterm sends for the down, right and left arrow keys.
        /// </summary>
        const string Down = "\u001b[B", Right = "\u001b[C", Left = "\u001b[D";
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        sealed class Game : IDisposable
        {
            readonly Process process;
            readonly StringBuilder screen = new StringBuilder();
            /// <summary>
            /// Index in screen up to which earlier WaitFor calls have read. Each search starts
            /// here, so the same text can be waited for again later, as the second test does with
            /// the name prompt.
            /// </summary>
            int seen;
            public readonly string Folder = Directory.CreateTempSubdirectory("snake").FullName;
            /// <summary>
            /// On Unix the second part is not rooted, so Path.Combine keeps the whole string as one
            /// file name inside Folder.
            /// </summary>
            public string ScoreFile => Path.Combine(Folder, @"D:\test.txt");

            public Game(string history = null)
            {
                // Seeds the score file with one earlier line before the game starts.
                if (history != null) File.WriteAllText(ScoreFile, history + "\n");
                var start = new ProcessStartInfo("script")
                {
                    WorkingDirectory = Folder,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    StandardInputEncoding = new UTF8Encoding(false),
                    StandardOutputEncoding = Encoding.UTF8,
                };
                // -q silences script's own messages, -e passes on the child's exit code, -f
                // flushes output at once and -c runs the given command. The typescript goes to
                // /dev/null.
                start.ArgumentList.Add("-qefc");
                start.ArgumentList.Add("dotnet \"" + Path.Combine(AppContext.BaseDirectory, "Snake.dll") + "\"");
                start.ArgumentList.Add("/dev/null");
                start.Environment["TERM"] = "xterm";
                process = Process.Start(start);
                // Reads output on another thread so the pipe does not fill up, and appends under
                // the same lock that WaitFor reads with. The loop ends when Read returns 0 at end
                // of stream.
                Task.Run(() =>
                {
                    var buffer = new char[4096];
                    int n;
                    while ((n = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                        lock (screen) screen.Append(buffer, 0, n);
                });
            }

            /// <summary>Waits for the text to appear after what earlier waits found, and returns what came between.</summary>
            public string WaitFor(string text)
            {
                var clock = Stopwatch.StartNew();
                while (clock.Elapsed < Wait)
                {
                    lock (screen)
                    {
                        int at = screen.ToString().IndexOf(text, seen, StringComparison.Ordinal);
                        if (at >= 0)
                        {
                            // For example, with seen at 10 and the text found at 25, the 15
                            // characters from index 10 are returned and seen moves past the match.
                            string between = screen.ToString(seen, at - seen);
                            seen = at + text.Length;
                            return between;
                        }
                    }
                    Thread.Sleep(100);
                }
                // Assert.Fail throws, so the return below only satisfies the compiler.
                lock (screen) Assert.Fail("\"" + text + "\" never shown; screen:\n" + screen);
                return null;
            }

            public void Type(string keys)
            {
                process.StandardInput.Write(keys);
                process.StandardInput.Flush();
            }

            public int ExitCode()
            {
                Assert.True(process.WaitForExit(Wait), "the game did not exit");
                return process.ExitCode;
            }

            public void Dispose()
            {
                // Kills script together with its dotnet child, then deletes the temp folder and
                // the score file inside it.
                if (!process.HasExited) process.Kill(true);
                Directory.Delete(Folder, true);
            }
        }

        [Fact]
        public void RoundEndsOnTheWallAndWritesANewScoreFile()
        {
            using var game = new Game();
            game.WaitFor("Definir le nom du Joueur");
            game.Type("Alice\r" + Down + Down + Right);
            game.WaitFor("-> Son score : 1 points !");
            // The next food is placed at random and may lie ahead on the same row, so read the final score.
            game.WaitFor("Felicitation Alice tu as obtenue ");
            // The text between this wait and the one before is the score, parsed below.
            string points = game.WaitFor(" points !");
            Assert.True(int.Parse(points) >= 1, points);
            Assert.Contains("Alice a réaliser un score de " + points + " points !", File.ReadAllText(game.ScoreFile, Encoding.UTF8));
            game.Type("q");
            game.WaitFor("MERCI d'avoir joué");
            Assert.Equal(0, game.ExitCode());
        }

        [Fact]
        public void SelfCollisionThenEnterPlaysAgainAndKeepsTheHistory()
        {
            // The seeded line must stay first, and each round's line must follow it in play order,
            // as the index checks below require.
            using var game = new Game("Old a réaliser un score de 7 points !");
            game.WaitFor("Definir le nom du Joueur");
            game.Type("Bob\r" + Left);
            game.WaitFor("Continuer ?");
            game.Type("\r");
            game.WaitFor("Definir le nom du Joueur");
            game.Type("Cy\r" + Left);
            game.WaitFor("Felicitation Cy tu as obtenue 0 points !");
            game.Type("q");
            Assert.Equal(0, game.ExitCode());
            string scores = File.ReadAllText(game.ScoreFile, Encoding.UTF8);
            int old = scores.IndexOf("Old a réaliser un score de 7 points !", StringComparison.Ordinal);
            int bob = scores.IndexOf("Bob a réaliser un score de 0 points !", StringComparison.Ordinal);
            int cy = scores.IndexOf("Cy a réaliser un score de 0 points !", StringComparison.Ordinal);
            Assert.True(old >= 0 && bob > old && cy > bob, scores);
        }

        [Fact]
        public void CountdownEndThanksThePlayerAndExits()
        {
            using var game = new Game();
            game.WaitFor("Definir le nom du Joueur");
            // No key is sent after the prompt appears, so the test relies on the game ending by
            // itself.
            game.Type("Dee\r" + Left);
            game.WaitFor("Continuer ?");
            game.WaitFor("MERCI d'avoir joué");
            Assert.Equal(0, game.ExitCode());
        }
    }
}

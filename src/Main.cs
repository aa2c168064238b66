/*
 * A console snake game. Main sets up the console and declares all game state as locals, and the
 * local functions share that state through closure. jouer resets the state, asks for a player
 * name, draws the frame and score panel, then loops forever: it moves the snake every 100 ms,
 * reads arrow keys and grows the snake on food. A wall or self hit calls ajouter, which appends a
 * score line to a text file and then calls FinDuGame. FinDuGame either starts jouer again from
 * inside that call chain or ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Snake
{
    /// <summary>
    /// A mutable pair of integer coordinates, used for snake cells, the head, the food and the
    /// direction vector. Clone gives an independent copy, which the snake list needs because the
    /// head position object is changed in place every tick.
    /// </summary>
    class Position
    {
        int x; 
        int y;

        public Position()
        {
            x = y = 0;
        }
        public Position(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public Position Clone ()
        {
            return new Position(x,y);
        }
        public int PositionX
        {
            get { return x;}
            set { this.x = value; }
        }
        public int PositionY
        {
            get { return y ; }
            set { this.y = value ; }
        }
    }
    class Program
    {
        static void Main(string[] args)
        {
            //configure la console
            Console.WriteLine("DEBUT");
            Console.BackgroundColor = ConsoleColor.Green;
            Console.ForegroundColor = ConsoleColor.Black;
            Console.Clear();
            Console.CursorVisible = false;
            
            //defini les variables
            Random random = new Random();
            Position nourriture = new Position(24,12);
            List<Position> serpent = new List<Position>();
            string laBouf = "O";
            string leSerpent = "$";
            string effSerpent = " ";
            string nomJoueur = "";
            string memoire = "";
            // This score history file is read in full and then overwritten at the end of each
            // game.
            string emplacementDuFichier = @"D:\test.txt";
            // Index of the last snake segment, so the count is compteur + 1; the starting value 3
            // gives four segments.
            int compteur = 3;
            int score = 0;
            Position position = new Position(10,10);
            // Direction vector of one cell per tick, starting to the right.
            Position vitesse = new Position(1, 0);

            //("reinitialise variable")
            void initVar()
            {
                // Restores everything jouer changes, so a restart from FinDuGame begins fresh;
                // memoire and the file path are left as they are.
                random = new Random();
                nourriture = new Position(24, 12);
                serpent = new List<Position>();
                nomJoueur = "";
                compteur = 3;
                score = 0;
                position = new Position(10, 10);
                vitesse = new Position(1, 0);
            }

            //main logique
            void jouer()
            {
                initVar(); 
                Console.Clear();
                Console.SetCursorPosition(35, 20);
                Console.Write("Definir le nom du Joueur :");
                nomJoueur = Console.ReadLine();
                Console.Clear();

                Console.ForegroundColor = ConsoleColor.DarkBlue;
                //Cadre
                for (int i = 0; i < 60; i++)
                {
                    // Draws walls at rows 0 and 25 and at columns 0 and 60, leaving x 1..59 and y
                    // 1..24 as the playing area that the test in the loop enforces.
                    Console.SetCursorPosition(i, 0);
                    Console.Write("#");
                    Console.SetCursorPosition(i, 25);
                    Console.Write("#");
                }
                for (int i = 0; i < 25; i++)
                {
                    Console.SetCursorPosition(0, i);
                    Console.Write("#");
                    Console.SetCursorPosition(60, i);
                    Console.Write("#");
                }

                Console.ForegroundColor = ConsoleColor.Black;
                // The name and score panel sits at column 70, to the right of the frame.
                Console.SetCursorPosition(70, 10);
                Console.WriteLine("-> Le Joueur : " + nomJoueur);
                Console.SetCursorPosition(70, 14);
                Console.WriteLine("-> Son score : " + score + " points !");
                Console.SetCursorPosition(nourriture.PositionX, nourriture.PositionY);
                Console.Write(laBouf);
                // Builds the starting snake of four cells at x 10 to 13, leaving position on the
                // head at 13.
                for (int i = 0; i <= compteur; i++)
                {
                    serpent.Add(position.Clone());
                    position.PositionX += vitesse.PositionX;
                }
                // After adding the cell at x 13 the loop has already moved position on to 14; this
                // step backs it up onto the last segment.
                position.PositionX -= vitesse.PositionX;

                while (true)
                {
                    // serpent[0] is the tail, and it is blanked now because RemoveAt(0) below
                    // drops it this tick.
                    Console.SetCursorPosition(serpent[0].PositionX, serpent[0].PositionY);
                    Console.Write(effSerpent);
                    // KeyAvailable keeps the loop from blocking, and at most one key is consumed
                    // per tick. No reversal check is made: pressing left while moving right puts
                    // the head on serpent[2], which the self-collision test ends the game on.
                    if (Console.KeyAvailable)
                    {
                        switch (Console.ReadKey().Key)
                        {
                            case ConsoleKey.DownArrow:
                                vitesse.PositionX = 0;
                                vitesse.PositionY = 1;
                                break;
                            case ConsoleKey.UpArrow:
                                vitesse.PositionX = 0;
                                vitesse.PositionY = -1;
                                break;
                            case ConsoleKey.RightArrow:
                                vitesse.PositionX = 1;
                                vitesse.PositionY = 0;
                                break;
                            case ConsoleKey.LeftArrow:
                                vitesse.PositionX = -1;
                                vitesse.PositionY = 0;
                                break;

                        }
                    }
                    position.PositionX += vitesse.PositionX;
                    position.PositionY += vitesse.PositionY;
                    // Reaching any wall coordinate ends the game through ajouter, which never
                    // returns here.
                    if (position.PositionX == 60 || position.PositionX == 0 || position.PositionY == 25 || position.PositionY == 0)
                    { ajouter(nomJoueur + " a réaliser un score de " + score + " points !"); }
                    // The test runs before the tail is removed, so it covers every segment
                    // including serpent[0]; moving into the cell the tail is leaving also counts
                    // as a hit.
                    for (int i = 0; i <= compteur; i++)
                    {
                        if (position.PositionX == serpent[i].PositionX && position.PositionY == serpent[i].PositionY)
                        { //collision serpant
                            ajouter(nomJoueur + " a réaliser un score de " + score + " points !"); }
                    }
                    // Moves by dropping the tail and appending a copy of the head, which keeps the
                    // count at compteur + 1, so serpent[compteur] is the new head drawn next.
                    serpent.RemoveAt(0);
                    serpent.Add(position.Clone());
                    Console.SetCursorPosition(serpent[compteur].PositionX, serpent[compteur].PositionY);
                    Console.Write(leSerpent);
                    // The 100 ms sleep sets the game speed of about ten moves per second.
                    Thread.Sleep(100);
                    if (position.PositionX == nourriture.PositionX)
                    { 
                        if( position.PositionY  == nourriture.PositionY)
                        {
                            // Adds a second copy of the head and raises compteur, so the next
                            // RemoveAt(0) leaves one extra entry and compteur still indexes the
                            // head.
                            serpent.Add(position.Clone());
                            compteur++;
                            score++;
                            Console.SetCursorPosition(70, 14);
                            Console.WriteLine("-> Son score : " + score + " points !");
                            // Next excludes its upper bound, giving x 1..58 and y 1..23, inside
                            // the frame.
                            nourriture.PositionX = random.Next(1, 59);
                            nourriture.PositionY = random.Next(1, 24);
                            Console.SetCursorPosition(nourriture.PositionX, nourriture.PositionY);
                            Console.Write(laBouf);
                        }
                    }

                }
            }
            //fin de jeu
            void FinDuGame()
            {
                Console.Clear();
                Console.SetCursorPosition(20, 14);
                Console.WriteLine("Fin Du Game !!");
                Console.SetCursorPosition(8, 16);
                Console.WriteLine("Felicitation " + nomJoueur + " tu as obtenue " + score + " points !");
                // Counts down over ten one-second ticks, showing 9 down to 0. Enter calls jouer
                // again, which does not return normally. Any other key, or the end of the
                // countdown, prints a thank-you and exits after three seconds.
                for (int i = 10; i > 0; i--)
                {
                    Console.SetCursorPosition(10,18);
                    Console.WriteLine("Continuer ? (Si OUI ->(touche)ENTRER)");
                    Console.SetCursorPosition(24,20);
                    Console.WriteLine("-> " + (i - 1) + " <-");
                    if (Console.KeyAvailable)
                    {
                        switch (Console.ReadKey().Key)
                        {
                            case ConsoleKey.Enter:
                                jouer();
                                break;
                            default:
                                Console.WriteLine("MERCI d'avoir joué");
                                Thread.Sleep(3000);
                                Environment.Exit(0);
                                break;
                        }
                    }
                    Thread.Sleep(1000);
                }
                Console.WriteLine("MERCI d'avoir joué");
                Thread.Sleep(3000);
                Environment.Exit(0);
            }

            void ajouter(string text)
            {
                // Order matters: lire builds the old contents plus the new line in memoire, ecrire
                // then overwrites the file with it, and only then does FinDuGame take over.
                lire(text);
                ecrire(memoire);
                FinDuGame();
            }

            void lire(string text)
            {
                // memoire outlives a game and initVar does not clear it, so it is emptied here.
                memoire = "";
                try
            {
                    //pass the file path and file name to the StreamReader constructor
                    string line;
                    // Each line read is re-appended with "\n", so the new text lands after the
                    // last old line; a file holding "A\nB" gives "A\nB\n" plus text.
                    StreamReader sr = new StreamReader(emplacementDuFichier);
                    //Read the first line of text
                    do
                    {
                        line = sr.ReadLine();
                        //Continue to read until you reach end of file
                        if (line != null) memoire += (line + "\n");
                    }
                    while (line != null);
                    memoire += text;
                    //close the file
                    sr.Close();
                }
                catch (Exception e)
                {
                Console.WriteLine("Exception: " + e.Message);
                    // When the read fails, for example if the file is absent, only the new line is
                    // kept, so ecrire starts the file over with this one score.
                    memoire = text;
                }
            }

            void ecrire(string text)
            {
                try
                {
                    // This StreamWriter constructor replaces the file contents, which is why lire
                    // must load the old lines first; WriteLine adds a final newline.
                    StreamWriter sw = new StreamWriter(emplacementDuFichier);
                    sw.WriteLine(text);
                    sw.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                }
            }
            // Starts the first game; the program ends through Environment.Exit rather than by
            // returning from this call.
            jouer();
            //fin main
        }
    }
}

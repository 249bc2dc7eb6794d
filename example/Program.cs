// The start: builds the scene, then reads one command a line from standard input and runs one frame after each.
using System;

Scene.Build();
string line;
while ((line = Console.ReadLine()) != null) Scene.Run(line);

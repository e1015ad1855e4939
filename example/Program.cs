using System;
using UnityEngine;

// Starts the scene and plays it from the commands read on standard input, one a line.
Console.OutputEncoding = System.Text.Encoding.UTF8;
GameScene.Build();
var host = new Host(Console.Out);
Console.WriteLine(Host.Help);
string line;
while ((line = Console.ReadLine()) != null && host.Execute(line)) { }

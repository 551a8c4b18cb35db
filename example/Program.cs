using System;
using System.Globalization;
using System.IO;
using Assets.game.scenes;
using UnityEngine;

/// <summary>
/// Starts App and plays the engine's part at 30 frames a second, reading commands from the file
/// named on the command line or from standard input.
/// </summary>
static class Program {
    const float FRAME = 1 / 30f;

    static void Main(string[] args) {
        var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        var app = new GameObject("App").AddComponent<App>();
        // The loader runs before the first command, up to ten seconds; clicks and back let the
        // views animate for half a second.
        for(int i = 0; i < 300 && app.router.top == null; i++) Headless.Frame(FRAME);
        Run(0.5f);
        string line;
        while(!Headless.quitRequested && (line = input.ReadLine()) != null) {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var arg = words.Length > 1 ? words[1].Trim() : "";
            var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch(words.Length > 0 ? words[0] : "") {
                case "": break;
                case "wait": Run(Number(arg)); break;
                case "click": if(!ScreenReader.Click(arg)) Console.WriteLine("no button " + arg); Run(0.5f); break;
                case "press": Headless.PointerDown(Number(xy[0]), Number(xy[1])); Run(FRAME); break;
                case "move": Headless.PointerMove(Number(xy[0]), Number(xy[1])); Run(FRAME); break;
                case "release": Headless.PointerUp(Number(xy[0]), Number(xy[1])); Run(FRAME); break;
                case "back": Headless.PressEscape(); Run(0.5f); break;
                case "screen": Console.Write(ScreenReader.Screen()); break;
                case "quit": return;
                default: Console.WriteLine("commands: wait S, click NAME, press X Y, move X Y, release X Y, back, screen, quit"); break;
            }
        }
    }

    static float Number(string s) {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static void Run(float seconds) {
        for(int i = 0; i < Math.Max(1, Math.Round(seconds / FRAME)) && !Headless.quitRequested; i++) Headless.Frame(FRAME);
    }
}

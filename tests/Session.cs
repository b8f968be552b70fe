using System.Collections.Generic;
using System.IO;
using BallBlaster;
using Example;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The game run from its start as the README's command runs it, on typed commands, on one
    /// device with one cloud folder.
    /// </summary>
    public class Session
    {
        public readonly string Device;
        public readonly string Cloud;
        public readonly Host Host;
        private readonly StringWriter _out = new StringWriter();

        public Session(string account = null, string device = null, string cloud = null, int scene = SceneBuilder.GameScene)
        {
            Device = device ?? Directory.CreateTempSubdirectory("device").FullName;
            Cloud = cloud ?? Directory.CreateTempSubdirectory("cloud").FullName;
            System.Console.SetOut(_out);
            System.Console.SetError(_out);
            Host = new Host(scene, Device, Cloud, account, _out);
        }

        /// <summary>Starts the game again on the same device and cloud.</summary>
        public Session Restart(string account = null)
        {
            return new Session(account, Device, Cloud);
        }

        /// <summary>Runs the commands and returns what they printed.</summary>
        public string Type(params string[] lines)
        {
            int start = _out.GetStringBuilder().Length;
            foreach (var line in lines)
            {
                if (!Host.Run(line)) break;
            }
            return _out.GetStringBuilder().ToString(start, _out.GetStringBuilder().Length - start);
        }

        /// <summary>From the splash, past the sign-in choice (if shown), to the main menu.</summary>
        public string ToMainMenu(string choice = "NO")
        {
            return Type("wait 5", "click " + choice, "wait 1");
        }

        /// <summary>From the main menu through how-to-play into play.</summary>
        public string Play()
        {
            return Type("click PLAY", "click CONTINUE", "wait 0.5");
        }

        public static List<UnitBase> Units()
        {
            var units = new List<UnitBase>();
            foreach (var go in Engine.Objects)
            {
                var unit = go.GetComponent<UnitBase>();
                if (unit != null && go.activeInHierarchy && unit.Health > 0) units.Add(unit);
            }
            return units;
        }

        /// <summary>Test set-up: moves a unit to a cell of the grid.</summary>
        public void Place(UnitBase unit, int x, int y)
        {
            unit.GridReference.SetPos(x, y);
            unit.UpdatePosition(SceneBuilder.Get<Transform>(Host.Scene.Board, "_gridOrigin").position);
        }

        /// <summary>
        /// Test set-up: puts the units in the gun's line of fire, one hit point each, the first
        /// ones as the named kinds; a row is added when there are fewer units than kinds.
        /// </summary>
        public List<UnitBase> LineUp(params string[] kinds)
        {
            var units = Units();
            if (units.Count < kinds.Length)
            {
                var grid = SceneBuilder.Get<GridManager>(Host.Scene.Board, "_gridManager");
                SceneBuilder.Get<BlastGrid>(grid, "_grid").AddRow(4, kinds.Length - units.Count);
                units = Units();
            }
            for (int i = 0; i < units.Count; i++)
            {
                Place(units[i], 2 + i % 2, 1 + i);
                units[i].Health = 1;
                if (i < kinds.Length) units[i].Settings = Definition(kinds[i]);
            }
            return units;
        }

        private UnitDefinition Definition(string name)
        {
            foreach (var category in Host.Scene.Board.WavesConfig.Categories)
                foreach (var unit in category.Units)
                    if (unit.name == name) return unit;
            return null;
        }

        /// <summary>Runs the commands with the store set to pay, as only a test may.</summary>
        public string Paid(params string[] commands)
        {
            Billing.Store.PaysPurchases = true;
            try
            {
                return Type(commands);
            }
            finally
            {
                Billing.Store.PaysPurchases = false;
            }
        }
    }
}

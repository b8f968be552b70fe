using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
            unit.UpdatePosition(Get<Transform>(Host.Scene.Board, "_gridOrigin").position);
        }

        public static T Get<T>(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null) return (T)info.GetValue(target);
            }
            throw new System.MissingFieldException(field);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}

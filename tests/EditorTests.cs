using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class EditorTests
    {
        readonly ITestOutputHelper log;
        public EditorTests(ITestOutputHelper log) { this.log = log; }

        [Fact]
        public void Debug()
        {
            using (var p = new Play("ContentDownload"))
            {
                p.Start("Main");
                foreach (var l in File.ReadAllLines("/tmp/dbg/run23.txt").TakeWhile(l => !l.StartsWith("click Duplicate"))) log.WriteLine(p.Run(l));
                try { Engine.RunOnMain(() => UnityEngine.Object.FindObjectOfType<TransformObject>().CopyObjects()); } catch (Exception e) { log.WriteLine(e.ToString()); }
                log.WriteLine(string.Join("\n", Engine.Errors));
            }
        }
    }
}

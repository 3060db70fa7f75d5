using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Play-mode tests run offline on a room built from item lines. Block(i) is the i-th line.
    /// </summary>
    public class PlayTests
    {
        const string Cube = "01_basicgeometry_01_cube", Explosive = "01_mechanical_03_explosive";

        // The editor opened offline on a saved room whose creation is these items, "NAME x y z [sx sy sz]" each.
        static Play Room(params string[] items)
        {
            var p = new Play("ContentDownload");
            // Items are split on spaces, so names cannot contain any. A line needs 4 tokens, or 7
            // with a size; 5 or 6 tokens throw on i[6].
            var w = items.Select(i => i.Split(' ')).ToArray();
            string V(string x, string y, string z) { return "{'x':" + x + ",'y':" + y + ",'z':" + z + "}"; }
            string List(string key, System.Func<string[], string> item) { return "'" + key + "':[" + string.Join(",", w.Select(item)) + "]"; }
            // Each name gets the _id000 suffix. Materials are saved as the string 'null'.
            var json = "{" + string.Join(",", List("nameObject", i => "'" + i[0] + "_id000'"), List("positionObject", i => V(i[1], i[2], i[3])),
                List("rotationObject", i => V("0", "0", "0")), List("sizeObject", i => i.Length > 4 ? V(i[4], i[5], i[6]) : V("1", "1", "1")),
                List("materialNameObject", i => "'null'")) + ",'SaveTime':'2021-01-01 10:00:00'}";
            var dir = Path.Combine(Application.persistentDataPath, "Resources", "localFiles");
            Directory.CreateDirectory(dir);
            // The file name matches CurrentRoomID "-P1" set below.
            File.WriteAllText(Path.Combine(dir, "-P1.txt"), json.Replace('\'', '"'));
            Engine.RunOnMain(() =>
            {
                // Both flags and the room id are set before the scene loads, on the main thread.
                GameStatic.IsOffline = true; GameStatic.IsSinglePlayer = true;
                Backend.Instance._GameDataModule.CurrentRoomID = "-P1";
                SceneManager.LoadScene("Main");
            });
            p.Run("wait 1");
            return p;
        }
        // The i-th item of the room.
        static Transform Block(int i) { return GameObject.Find("CreationHolder").transform.GetChild(i + 1); }
        static string Creation()
        {
            // This is the snapshot compared before Play and after Stop. F4 rounding hides float
            // drift below 0.0001.
            return string.Join("\n", GameObject.Find("CreationHolder").transform.Cast<Transform>().Select(t => t.name + " " + t.localPosition.ToString("F4") + " " + t.localEulerAngles.ToString("F4") + " " + t.gameObject.activeSelf));
        }
        /// <summary>
        /// Every spawned object carries an ObjectSpawnDestroyer, so the count of those is the count
        /// alive.
        /// </summary>
        static int Spawned() { return Object.FindObjectsOfType<ObjectSpawnDestroyer>().Length; }

        [Fact]
        public void PlayDropsUnsupportedBlocksHoldsJointedOnesAndStopPutsAllBackAndRemovesTheSwitches()
        {
            // Block 2 floats at 4.5 and must fall to 0.5. Block 1 rests on block 0, which has the
            // destroyer (block 3) beside it. Blocks 4 and 5 are the two explosives.
            using (var p = Room(Cube + " 0 0.5 0", Cube + " 0 1.5 0", Cube + " 3 4.5 0", "01_mechanical_06_destroyer 1 0.5 0", Explosive + " -3 0.5 0", Explosive + " -5 0.5 0"))
            {
                string before = Creation();
                p.Run("click Play", "wait 1");
                Assert.Equal(0.5f, Block(2).position.y, 2);
                Assert.Equal(new Vector3(0, 1.5f, 0), Block(1).position);
                // Invariant culture keeps "500" and "Infinity" the same text on every machine.
                Assert.Equal(new[] { "TheWorld 500", Block(1).name + " 500", Block(3).name + " Infinity" },
                    Block(0).GetComponents<FixedJoint>().Select(j => j.connectedBody.name + " " + j.breakForce.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                // Each explosive gets one switch, but Switches shows only the one picked in
                // MechanicalSelection.
                Assert.Equal(new[] { Block(4).name + "-switch", Block(5).name + "-switch" }, GameObject.Find("Switches").transform.Cast<Transform>().Select(t => t.name));
                Assert.Contains(Block(4).name, p.Show("Switches"));
                Assert.DoesNotContain(Block(5).name, p.Show("Switches"));
                p.Run("select MechanicalSelection 1");
                Assert.Contains(Block(5).name, p.Show("Switches"));
                Assert.DoesNotContain(Block(4).name, p.Show("Switches"));
                p.Run("click Stop");
                Assert.Equal(before, Creation());
                Assert.Empty(GameObject.Find("CreationHolder").GetComponentsInChildren<Rigidbody>());
                Assert.Empty(GameObject.Find("CreationHolder").GetComponentsInChildren<Joint>());
                Assert.Equal(0, GameObject.Find("Switches").transform.childCount);
                // Stop resets the selection to index 0.
                Assert.Contains("MechanicalSelection  select 0\n", p.Show("MechanicalSelection"));
            }
        }

        [Fact]
        public void MagnetPullsFreeBodiesWithinItsRadius()
        {
            using (var p = Room("01_mechanical_02_magnet 0 0.5 0", Cube + " 5 6 0", Cube + " 20 6 0"))
            {
                p.Run("click Play");
                Engine.RunFor(0.3f);
                // Block 1 is about 7.4 from the magnet and gets pulled. Block 2 is about 20.7 away
                // and stays put.
                Assert.True(Block(1).position.x < 4.5f, "pulled");
                Assert.Equal(20f, Block(2).position.x);
            }
        }

        [Fact]
        public void AnExplosiveHitFasterThanItsImpactVelocityBlowsItsNeighboursAwayAndDisappears()
        {
            // Block 4 drops 3 units onto the explosive at 2.5. The cube at 1.65 falls only 0.15
            // onto the explosive at 5, which is too slow to set it off.
            using (var p = Room(Cube + " 0 0.5 0", Cube + " 0 1.5 0", Explosive + " 0 2.5 0", Cube + " 1 2.5 0", Cube + " 0 6 0", Explosive + " 5 0.5 0", Cube + " 5 1.65 0"))
            {
                p.Run("click Play", "wait 1");
                Assert.False(Block(2).gameObject.activeSelf);
                Assert.True(Block(3).position.x > 3 && Block(4).position.y > 6, "blown away");
                Assert.Equal(new Vector3(0, 1.5f, 0), Block(1).position);
                Assert.True(Block(5).gameObject.activeSelf, "a slow hit");
                Assert.Equal(1.5f, Block(6).position.y, 2);
                p.Run("click Stop");
                Assert.True(Block(2).gameObject.activeSelf);
                // Stop puts blown blocks back at their saved local positions.
                Assert.Equal(new Vector3(1, 2.5f, 0), Block(3).localPosition);
            }
        }

        [Fact]
        public void SpawnerSpawnsEverySecondAndTheSpawnedDieAfterTheirLifetimeOrOnADestroyer()
        {
            using (var p = Room("01_mechanical_04_spawner 0 0.5 0"))
            {
                p.Run("click Play");
                Engine.RunFor(2);
                // One is spawned per second.
                Assert.Equal(2, Spawned());
                Assert.Equal("spawnObject", Block(0).GetChild(1).tag);
                Engine.RunFor(3);
                // Four, not five, after five seconds: the oldest has outlived its lifetime.
                Assert.Equal(4, Spawned());
            }
            // The 3 by 3 destroyer at x 2 takes in spawned objects, leaving one alive after two
            // seconds.
            using (var p = Room("01_mechanical_04_spawner 0 0.5 0", "01_mechanical_06_destroyer 2 0.5 1 3 1 3"))
            {
                p.Run("click Play");
                Engine.RunFor(2);
                Assert.Equal(1, Spawned());
                p.Run("click Stop");
                Assert.Equal(0, Spawned());
            }
        }

        [Fact]
        public void FlapSwingsItsPaddleJoinedToTheBlockAboveUntilItsSwitchStopsIt()
        {
            using (var p = Room("01_mechanical_01_flap 0 0.5 0", Cube + " 0 1.5 0"))
            {
                p.Run("click Play");
                var paddle = Block(0).Find("Paddle");
                Assert.Equal(Block(1).GetComponent<Rigidbody>(), paddle.GetComponent<FixedJoint>().connectedBody);
                float x = paddle.localEulerAngles.x;
                Engine.RunFor(0.2f);
                Assert.NotEqual(x, paddle.localEulerAngles.x);
                // The joint to the paddle holds the block above in place.
                Assert.Equal(new Vector3(0, 1.5f, 0), Block(1).position);
                p.Run("click Switches/" + Block(0).name + "-switch");
                Assert.Equal(Vector3.zero, paddle.localEulerAngles);
                // The switch resets the paddle and removes its joint.
                Assert.Null(paddle.GetComponent<FixedJoint>());
            }
        }

        [Fact]
        public void FlatJointHingesToItsUpperAndLowerNeighboursWithinItsAngleAndFixesTheSideOnes()
        {
            using (var p = Room(Cube + " 0 0.5 0", "01_mechanical_05_flatjoint 0 1.5 0", Cube + " 0 2.5 0", Cube + " 1 1.5 0"))
            {
                p.Run("click Play");
                var joint = Block(1);
                // The upper neighbour comes first. Both hinges are limited to -90..90.
                Assert.Equal(new[] { Block(2).name + " -90 90", Block(0).name + " -90 90" },
                    joint.GetComponents<HingeJoint>().Select(h => h.connectedBody.name + " " + h.limits.min + " " + h.limits.max));
                Assert.True(joint.GetComponents<HingeJoint>().All(h => h.useLimits));
                // The side neighbour is held by two fixed joints.
                Assert.Equal(2, joint.GetComponents<FixedJoint>().Count(j => j.connectedBody == Block(3).GetComponent<Rigidbody>()));
                p.Run("click Stop");
                Assert.Empty(joint.GetComponents<Joint>());
            }
        }

        [Fact]
        public void WindPushesFreeBodiesTheChosenWayAndTheQuakeShakesTheEarthUntilStop()
        {
            using (var p = Room(Cube + " 0 0.5 0", Cube + " 3 3 0"))
            {
                // WindDirection index 2 blows toward -z.
                p.Run("click Play", "select WindDirection 2", "toggle WindToggle on", "toggle QuakeToggle on");
                Engine.RunFor(1);
                Assert.True(Block(1).position.z < -1, "blown south");
                Assert.NotEqual(Vector3.zero, GameObject.Find("Earth").transform.position);
                Assert.Equal(new Vector3(0, 0.5f, 0), Block(0).position);
                p.Run("click Stop");
                Assert.Equal(Vector3.zero, GameObject.Find("Earth").transform.position);
                Assert.Contains("WindToggle  off", p.Show("Forces"));
                // Stop also turns off the PhysicsManager's sphere collider.
                Assert.False(Object.FindObjectOfType<PhysicsManager>().GetComponent<SphereCollider>().enabled);
            }
        }
    }
}

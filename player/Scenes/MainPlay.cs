// Play mode in the editor (Main): the Play and Stop buttons, the earth (which shakes), the water, the wind (on the
// physics manager, with the sphere it blows in), the force toggles and sliders, and the switches of the mechanical parts.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static GamePlayer.SceneKit;

namespace GamePlayer
{
    static class MainPlay
    {
        /// <summary>
        /// This reflection lookup also finds non-public instance fields. GetField returns null when
        /// the name is missing, so a GetValue on the result then throws NullReferenceException.
        /// </summary>
        static FieldInfo Field(object target, string name) { return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
        static Slider Slider(string name, Transform parent, float max, float value)
        {
            // maxValue is set before value because a Slider clamps value to its range. With the
            // default max of 1, WaterLevel's 2 would be clamped to 1 if the two lines were
            // swapped.
            var s = Ui<Slider>(name, parent); s.maxValue = max; s.value = value; return s;
        }
        static GameObject Toggle(string name, Transform parent, System.Action turn)
        {
            var t = Ui<Toggle>(name, parent);
            Label("Label", t.transform, name);
            // The listener ignores the new bool and calls turn once per change, whether the toggle
            // was switched on or off.
            t.onValueChanged.AddListener(on => turn());
            return t.gameObject;
        }

        internal static void Build(UIManager ui, EditorManager editor, PhysicsManager physics, ViewportManager viewport, Transform canvas)
        {
            // PhysicsToggler is read from ui by reflection and must already hold a Transform.
            var toggler = (Transform)Field(ui, "PhysicsToggler").GetValue(ui);
            Button("Play", toggler, "Play").onClick.AddPersistentListener(editor, "PlayGame");
            Button("Stop", toggler, "Stop").onClick.AddPersistentListener(viewport, "TurnOffPhysics");

            var earth = Go("Earth");
            var shaker = earth.AddComponent<Earthshaker>();
            // Earthshaker, Wind and the 30-unit trigger sphere all start disabled. The water
            // object is created with its third argument false and scaled to 50 by 50.
            shaker.enabled = false;
            var water = Go("Water", null, false);
            water.transform.localScale = new Vector3(50, 1, 50);
            water.AddComponent<BoxCollider>().isTrigger = true;
            var wind = physics.gameObject.AddComponent<Wind>();
            wind.enabled = false;
            var sphere = physics.gameObject.AddComponent<SphereCollider>();
            sphere.isTrigger = true; sphere.radius = 30; sphere.enabled = false;
            physics.waterHolder = water;
            physics.earthHolder = earth;

            var forces = Ui("Forces", canvas).transform;
            // The toggle order is wind, water, quake.
            Set(ui, "physicToggles", new[] { Toggle("WindToggle", forces, physics.TurnTheWind), Toggle("WaterToggle", forces, physics.TurnTheWater), Toggle("QuakeToggle", forces, physics.TurnTheEarth) });
            Set(ui, "forcesProperties", new GameObject[0]);
            Set(ui, "windSlider", Slider("WindStrength", forces, 1, 1));
            var direction = Ui<Dropdown>("WindDirection", forces);
            direction.AddOptions(new List<string> { "North", "East", "South", "West" });
            Set(ui, "windDirDropdown", direction);
            ui.wind = wind;
            ui.water = water.AddComponent<Water>();
            Set(ui, "waterSlider", Slider("WaterLevel", forces, 5, 2));
            Set(ui, "earthShaker", shaker);
            Set(ui, "quakeSlider", Slider("QuakeStrength", forces, 1, 0.2f));

            var switches = Add<SwitchManager>("SwitchManager");
            // The editor and the UI share one SwitchManager.
            Set(editor, "switchManager", switches);
            Set(ui, "switchManager", switches);
            Set(ui, "MechanicalSelection", Ui<Dropdown>("MechanicalSelection", canvas));
            Set(ui, "SwitchUIContainer", Ui("Switches", canvas).transform);
            // The switch button is built with no parent and an empty label.
            Set(ui, "Prefab", Engine.Asset(() => Button("Switch", null, "").gameObject));
        }
    }
}

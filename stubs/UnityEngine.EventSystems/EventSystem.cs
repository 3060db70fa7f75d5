// Stand-in for Unity UI (uGUI): EventSystem keeps the selected object and sends OnSelect; nothing is
// raycast here, IsPointerOverGameObject answers the flag pointerOverUI that the player sets.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // Enabled event systems in the order they were enabled; Unity's current is the first of them.
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        // Set by the player when the pointer is over a UI element (no UI raycasting here).
        public static bool pointerOverUI;

        static EventSystem() { Engine.ResetActions.Add(() => { s_Systems.Clear(); pointerOverUI = false; }); }

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set
            {
                int i = s_Systems.IndexOf(value);
                if (i >= 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); }
            }
        }

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            m_CurrentSelected = selected;
            var data = new BaseEventData(this);
            // As ExecuteEvents: every active and enabled ISelectHandler on the object, errors logged.
            if (selected != null && selected.activeInHierarchy)
            {
                foreach (var c in selected.GetComponents<Component>())
                {
                    var handler = c as ISelectHandler;
                    if (handler == null) continue;
                    var b = c as Behaviour;
                    if (b != null && !(b.enabled && b.gameObject.activeInHierarchy)) continue;
                    try { handler.OnSelect(data); }
                    catch (Exception e) { Debug.LogError(e); }
                }
            }
            m_SelectionGuard = false;
        }

        public bool IsPointerOverGameObject() { return pointerOverUI; }

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }
    }
}

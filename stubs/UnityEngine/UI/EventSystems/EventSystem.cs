// Stand-in for the Unity UI package (UnityEngine.EventSystems.EventSystem and input modules): holds the selection; there is no pointer here.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        public BaseInputModule currentInputModule
        {
            get { return GetComponent<BaseInputModule>(); }
        }

        protected override void OnEnable()
        {
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Unity also sends deselect and select events to the old and new objects; here only
            // the field changes, and nothing sets the guard, so alreadySelecting stays false.
            if (m_SelectionGuard) return;
            m_CurrentSelected = selected;
        }

        // No pointer exists here, so it is never over the UI.
        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class StandaloneInputModule : BaseInputModule
    {
        readonly Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        public float inputActionsPerSecond = 10f;

        // Unity's PointerInputModule member; the game reaches it by reflection.
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(GetComponent<EventSystem>());
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }
    }
}

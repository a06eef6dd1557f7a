// Stand-in for the Unity engine: Behaviour (enabled sends OnEnable/OnDisable to a MonoBehaviour).
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (this is MonoBehaviour && m_GameObject != null)
					Loop.Refresh((MonoBehaviour)this);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy; } }
	}
}

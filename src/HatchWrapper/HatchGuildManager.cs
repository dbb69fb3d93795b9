/*
 * Declares a guild data holder with private name, leader and member fields and no accessors, plus
 * a singleton component whose Awake registers the first instance and whose Update and Init do
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Rcs;

namespace HatchWrapper
{
  public class GuildProperties
  {
    private string m_name;
    private string m_leaderId;
    private List<string> m_memberIds;
  }

  public class HatchGuildManager : MonoBehaviour
  {
		#region Singleton Instance
		private static HatchGuildManager m_instance = null;
		public static HatchGuildManager Instance {
			get {
				return m_instance;
			}
		}
		#endregion

		#region MonoBehaviour
		public void Awake() {
			if ( m_instance == null ) {
				m_instance = this;
			} else {
				Debug.LogWarning("Multiple instances of HatchGuildManager found");
			}
    }

    public void Update() 
    {	
    }
		#endregion
		#region Public Methods    
    public void Init()
    {
    }

    #endregion
	}
}

using UnityEngine;
using System;

[Serializable]
public abstract class ManagerBase : MonoBehaviour
{
	//----------------------------------------------
	//    파라미터
	//----------------------------------------------
	
	// 초기화 순서
	public int m_initializationPriority;

    // 초기화 상태
    protected bool m_initialized;
	
	// 초기화 여부
	public bool initialized	{ get { return m_initialized; } }

    // 초기화 순서
    public int initializationPriority { get { return m_initializationPriority; } }

	//----------------------------------------------
	//    구현부
	//----------------------------------------------

	/// <summary>
	/// 초기화
	/// </summary>
	public abstract void Init();

	/// <summary>
	/// 초기화 순서 정리
	/// </summary>
	public static int Sort(ManagerBase manager1, ManagerBase manager2)
	{
		// A null on either side compares as equal, so sorting a list with missing managers does
		// not throw here.
		if(manager1 == null || manager2 == null)
			return 0;

		// Ascending order: a lower m_initializationPriority sorts first and is initialized
		// earlier.
		return manager1.initializationPriority.CompareTo(manager2.initializationPriority);
	}

}

/*
 * Rotates its transform every frame by m_speed degrees per second about each local axis, resetting
 * the rotation to m_initialRotation whenever it is enabled.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
    //----------------------------------------------
    //    변수
    //----------------------------------------------

    public Vector3 m_initialRotation = Vector3.zero;
    
    public Vector3 m_speed = new Vector3( 0f, 0f, 360 );

    public bool m_ignroeTimescale;

    //----------------------------------------------
    //    구현부
    //----------------------------------------------
    
    public float speed
    {
        get
        {
            return m_speed.z;
        }
        set
        {
            // Setting speed also zeroes the x and y rates.
            m_speed = new Vector3(0,0,value);
        }
    }
    
    public void Awake()
    {
    }
    
    public void Start()
    {
    }
    
    [ContextMenu ("Apply initial rotation")]
    public void OnEnable()
    {
        // Absolute world rotation, so each re-enable restarts from the same pose.
        transform.rotation = Quaternion.Euler( m_initialRotation );
    }
    
    public void OnDisable()
    {
        
    }

    public void Update()
    {
        // With m_ignroeTimescale set, the spinner keeps turning even when Time.timeScale is zero.
        float timeScale = m_ignroeTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
        transform.Rotate( timeScale * m_speed );
    }
}

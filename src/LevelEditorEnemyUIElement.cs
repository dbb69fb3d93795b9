using UnityEngine;

/* A little UI thingie that follows the enemy around in screen space. */
public class LevelEditorEnemyUIElement : MonoBehaviour
{
    public const string PREFAB_PATH = "LevelEditor/LevelEditorEnemyUIElement";

    private LevelEditorEnemy m_enemy;           /* The enemy we're drawing to wich to show the UI. */

	private GameObject m_directionArrow;		/* Shows which direction the enemy wants to go. */
	private UISprite m_directionArrowSprite;	/* Reference to the sprite on the game object. */
    
    private Camera m_editorCamera;              /* Camera for the level editor. */
    private Camera m_uiCamera;                  /* Camera for the UI thingies. */

    /* Init. */
    public void Init(LevelEditorEnemy enemy)
    {
        m_enemy = enemy;

		/* Bind all UI elements. */
		Utils.BindGameObject(ref m_directionArrow, "DirectionArrow", transform);
		Utils.BindComponent<UISprite>(ref m_directionArrowSprite, "Sprite", m_directionArrow.transform);

        /* Save cameras. */
        m_editorCamera = LevelEditor.Instance.camera;
        // The UI camera is found by the NGUI layer, so that layer must exist and have a camera.
        m_uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
    }

    /* Update. */
    public void LateUpdate()
    {
        /* There's a few things here which are specific to cam settings... FFFFUUUUUUUUUU NGUIIIIIII */

        if (m_enemy == null)
            return;

        /* First, move to proper world space. */
        Vector3 worldPoint = m_enemy.center;

        /* Second, from world space to screen space. */
        Vector3 pixelPoint = m_editorCamera.WorldToScreenPoint(worldPoint);

        /* Third, from screen space to NGUI world space. */
        pixelPoint.z = 0;       /* We're on the same plane already. */
        Vector3 uiPoint = m_uiCamera.ScreenToWorldPoint(pixelPoint);
        // Dividing by the parent's scale turns NGUI world units into the local units of the UI
        // root.
        uiPoint.x /= m_uiCamera.transform.parent.localScale.x;
        uiPoint.y /= m_uiCamera.transform.parent.localScale.y;

        /* Finally, from NGUI world space will be different from NGUI local space. */
        transform.localPosition = uiPoint;

        /* Now we can set up our little widgets. */
        m_directionArrow.transform.localRotation = Quaternion.Euler(0f, 0f, enemy.waveProperties.attackDirection);
        // A selected arrow pulses alpha between 0.5 and 1; otherwise it is fully opaque.
        m_directionArrowSprite.alpha = m_enemy.selected ? (0.75f + 0.25f * Mathf.Sin(Time.realtimeSinceStartup / LevelEditorEntity.HIGHLIGHT_BLINK_FREQUENCY)) : 1f;
    }

    /* Getters. */
    public LevelEditorEnemy enemy
    {
        get
        {
            return m_enemy;
        }
    }
}

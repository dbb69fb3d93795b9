/*
 * Shows a launch preview for a pet. Given an aim direction and a power, it casts a circle the size
 * of the pet along that direction and reflects it off hits to build a polyline of waypoints. It
 * then spreads a fixed pool of path-element meshes along that polyline and puts an impact marker
 * at the first contact. Start must run before Activate or Aim, because it creates the arrow, the
 * marker and the element pool that every later call uses. Simulate writes the waypoint list and
 * its summed length, and DrawPath, DrawImpact and PlaceElementOnPath read them.
 */
using UnityEngine;
using System.Collections.Generic;

public class AimingArrow : MonoBehaviour
{
	/// <summary>
	/// Local Y scale of the arrow at power 0 and 1. Mathf.Lerp clamps power, so a power above 1
	/// still gives 1.5.
	/// </summary>
	private const float POWER_SCALE_MIN = 0.5f;
	private const float POWER_SCALE_MAX = 1.5f;
	
	/// <summary>
	/// Alpha of the path elements and the impact marker at power 0 and 1, also taken through a
	/// clamped Lerp.
	/// </summary>
	private const float POWER_ALPHA_MIN = 0.0f;
	private const float POWER_ALPHA_MAX = 1.0f;
	
	/// <summary>
	/// Length in world units of the straight stub added after the last allowed bounce. It replaces
	/// whatever simulation distance is left.
	/// </summary>
	private const float POST_BOUNCE_DISTANCE = 2.0f;
	
	private Pet m_pet = null;
	private Collider2D m_petCollider = null;
	/// <summary>
	/// Pet center captured in Activate. Simulate casts its first segment from here, while the first
	/// waypoint is the pet's center at Aim time.
	/// </summary>
	private Vector3 m_petOriginalPosition;
	
	[Header("Visuals")]
	[Tooltip("Arrow visual's prefab.")]
	[Space(10f)]
	public GameObject m_prefab;
	
	[Tooltip("A single aiming path element's prefab.")]
	public GameObject m_pathElementPrefab;
	
	[Tooltip("Impact indicator prefab.")]
	public GameObject m_ImpactPrefab;
	
	[Tooltip("Space between visual aiming path elements (world units).")]
	public float m_pathElementSpacing = 1.0f;
	
	[Tooltip("Aiming path's animation speed (0.0f does not animate).")]
	public float m_pathAnimationSpeed = 0.0f;
	
	[Header("Simulation")] 
	[Space(10f)]
	[Tooltip(" Distance of simulated flight (world units).")]
	public float m_simulationDistance = 10.0f;
	
	[Tooltip("Number of bounces to simulate.")]
	public int m_simulatedBounces = 1;
	
	/// <summary>
	/// Waypoints hold the pet center, then each contact point, then an end point. m_pathLength is
	/// the sum of the segment lengths, accumulated in Simulate.
	/// </summary>
	private List<Vector3> m_pathWayPoints = null;
	private float m_pathLength = 0.0f;
	private PathElement[] m_pathElements = null;
	
	private GameObject m_pathElementsContainer = null;
	
	private GameObject m_visual = null;
	private Vector3 m_arrowOriginalSize;
	
	private GameObject m_impactVisual = null;
	private Mesh m_impactVisualMesh = null;
	private Color32[] m_impactVisualColors = null;
	
	/// <summary>
	/// Reused hit buffer for CircleCastNonAlloc. At most 32 hits are reported per cast.
	/// </summary>
	protected RaycastHit2D[] m_raycashHit = new RaycastHit2D[32];
	
	public void Awake()
	{
	}

	public void Start()
	{
        m_visual = Instantiate(m_prefab) as GameObject;
        m_visual.transform.parent = transform;
        m_visual.transform.localPosition = Vector3.zero;
		m_arrowOriginalSize = m_visual.GetComponentInChildren<Renderer>().bounds.size;
		
		m_impactVisual = Instantiate(m_ImpactPrefab) as GameObject;
		m_impactVisual.transform.parent = transform;
        m_impactVisual.transform.localPosition = Vector3.zero;
		// MeshFilter.mesh gives this instance its own mesh, so colors32 writes tint only this
		// marker.
		m_impactVisualMesh = m_impactVisual.GetComponentInChildren<MeshRenderer>().GetComponent<MeshFilter>().mesh;
		// Per-vertex color buffer, refilled on each DrawImpact call.
		m_impactVisualColors = new Color32[m_impactVisualMesh.vertexCount];
		
		m_pathWayPoints = new List<Vector3>();
		
		m_pathElementsContainer = new GameObject("PathElements");
		m_pathElementsContainer.transform.parent = transform;
		// PlaceElementOnPath writes world-space waypoint x and y as element local positions. These
		// line up with world space while this object stays at the origin, where Reset puts it.
		m_pathElementsContainer.transform.localPosition = new Vector3(0,0,2);
		
		// The pool is sized once to cover the whole simulated distance. For example, 10 / 1.0
		// gives 10 elements and 10 / 3 = 3.33 rounds up to 4. Changing the distance or the spacing
		// later does not resize it.
		m_pathElements = new PathElement[Mathf.CeilToInt(m_simulationDistance/m_pathElementSpacing)];
		for(int a = 0; a < m_pathElements.Length; ++a)
		{
			m_pathElements[a] = new PathElement();
			
			m_pathElements[a].container = Instantiate(m_pathElementPrefab) as GameObject;
			m_pathElements[a].container.name = string.Format("PathElement{0:00}", a);
			m_pathElements[a].container.transform.parent = m_pathElementsContainer.transform;
			
			MeshRenderer r = m_pathElements[a].container.GetComponentInChildren<MeshRenderer>();
			m_pathElements[a].mesh = r.GetComponent<MeshFilter>().mesh;
			
			// Keep the mesh's own vertex colors if it has any. Otherwise allocate one entry per
			// vertex.
			m_pathElements[a].colors = m_pathElements[a].mesh.colors32;
			if (m_pathElements[a].colors == null || m_pathElements[a].colors.Length == 0)
				m_pathElements[a].colors = new Color32[m_pathElements[a].mesh.vertexCount];
			
			// Every element starts white; SetElementAlpha later replaces the whole color, alpha
			// included.
			for(int b = 0; b < m_pathElements[a].colors.Length; ++b)
				m_pathElements[a].colors[b] = Color.white;
		}
		
		// Start ends in the same hidden, unbound state that Reset produces.
		Reset();
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}
	
	/// <summary>
	/// Moves this object to the world origin, hides all three visuals and unbinds the pet. Aim then
	/// keeps everything hidden until Activate binds a pet again.
	/// </summary>
	public void Reset()
	{
        transform.position = Vector3.zero;
		
		m_visual.SetActive(false);
		m_impactVisual.SetActive(false);
		m_pathElementsContainer.SetActive(false);
		
		m_petCollider = null;
		m_pet = null;
	}

	public void Update()
	{
	}
	
	/// <summary>
	/// Binds the pet and snapshots its center as the first cast origin. Passing null unbinds, and
	/// Aim then hides everything.
	/// </summary>
	public void Activate(Pet pet)
	{
		m_pet = pet;
		
		if (m_pet != null)
		{
			m_visual.transform.position = m_pet.center;
			m_petCollider = m_pet.GetComponentInChildren<Collider2D>();
			m_petOriginalPosition = m_pet.center;
		}
		else
			m_petCollider = null;
	}
	
	/// <summary>
	/// Power at or below zero, or no bound pet, hides the preview. Otherwise each call re-simulates
	/// and redraws the whole path.
	/// </summary>
	public void Aim(Vector3 direction, float power)
	{
		if (power <= 0.0f || m_pet == null)
		{
			m_visual.SetActive(false);
			m_impactVisual.SetActive(false);
			m_pathElementsContainer.SetActive(false);
		}
		else
		{
			// Simulate only checks that this vector is non-zero and normalizes it again, so the
			// launch speed affects nothing but that check.
			Simulate(direction.normalized * m_pet.GetLaunchSpeed(power));
			
			m_visual.transform.position = m_pet.center;
			// Atan2(-x, y) is the Z angle from +Y to the direction. Aiming right at (1,0) gives
			// -90 degrees and aiming up at (0,1) gives 0.
			m_visual.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Rad2Deg * Mathf.Atan2(-direction.x, direction.y));
			// Only Y stretches: power 0.5 gives a scale of 1.0 and power 1 gives 1.5.
			m_visual.transform.localScale = new Vector3(1f, Mathf.Lerp(POWER_SCALE_MIN, POWER_SCALE_MAX, power), 1f);
			
			m_visual.SetActive(true);
			
			// DrawPath reads m_pathWayPoints[1] only when Simulate has added at least two points;
			// with a zero launch speed the list stays empty and every path element is hidden.
			DrawPath(power);
			m_pathElementsContainer.SetActive(true);
			
			DrawImpact(power);
		}
	}
	
	/// <summary>
	/// Clears the waypoints and returns with none if there is no pet or no launch vector. Otherwise
	/// it casts segment by segment from the pet center, consuming m_simulationDistance as it goes.
	/// </summary>
	private void Simulate(Vector3 launchVector)
	{
		m_pathWayPoints.Clear();
		
		if (m_pet == null || launchVector.sqrMagnitude <= 0 )
		{
			return;
		}
		
		float distanceRemaining = m_simulationDistance;
		
		m_pathWayPoints.Add(m_pet.center);
		
		Vector3 direction = launchVector.normalized;
		
		int bounces = 0;
		
		m_pathLength = 0f;
		
        // The limit L is the simulated bounces plus the pet's assist bounces. With L = 1, a hit at
        // 4 units gives the center, the hit, and the hit plus 2 units along the reflected
        // direction, a length of 6. A miss gives one 10-unit segment. With L = 0 the path is only
        // a 2-unit stub.
        while(distanceRemaining > 0 && bounces <= m_simulatedBounces + m_pet.aimingAssistBounces)
		{
			// Once the bounce limit is reached, the path ends with a short fixed stub instead of a
			// cast over the remaining distance.
			if (bounces >= m_simulatedBounces + m_pet.aimingAssistBounces)
			{
				m_pathWayPoints.Add(m_pathWayPoints[m_pathWayPoints.Count -1] + direction * POST_BOUNCE_DISTANCE);
				
				m_pathLength += POST_BOUNCE_DISTANCE;
				
				distanceRemaining = 0;
				continue;
			}
			
			// The first cast starts from the Activate snapshot. Later casts start from the
			// previous hit's centroid, where the circle sat at contact.
			Vector3 origin = m_pathWayPoints.Count == 1 ? m_petOriginalPosition : m_pathWayPoints[m_pathWayPoints.Count -1];
            // Using the pet's radius makes each waypoint the circle's center at contact rather
            // than a point on the surface. Only layers in the pet's bounce mask are hit.
            int numHits = Physics2D.CircleCastNonAlloc(origin, m_pet.colliderRadius, direction, m_raycashHit, distanceRemaining, m_pet.bounceLayerMask);

            bool pathExtended = false;
            for (int i = 0; i < numHits; ++i)
			{
				// Skips the pet's own collider and any hit with fraction 0, meaning a shape
				// already touched at the origin. This keeps a cast from the last contact from
				// hitting the surface it just left. The first hit that passes is used.
				if (m_raycashHit[i].collider != m_petCollider && m_raycashHit[i].fraction > 0)
				{
					pathExtended = true;
                    m_pathWayPoints.Add(m_raycashHit[i].centroid);
					direction = Vector3.Reflect(direction, m_raycashHit[i].normal).normalized;
					
					// Both the remaining distance and the total length are charged with the
					// segment from the previous waypoint to this contact.
					distanceRemaining -= (m_pathWayPoints[m_pathWayPoints.Count - 1] - m_pathWayPoints[m_pathWayPoints.Count - 2]).magnitude;
					
					m_pathLength += (m_pathWayPoints[m_pathWayPoints.Count -1] - m_pathWayPoints[m_pathWayPoints.Count -2]).magnitude;
					
					++bounces;
					break;
				}
			}
			
			if (!pathExtended)
			{
				// With no usable hit, the path runs straight for whatever distance is left and
				// ends.
				m_pathWayPoints.Add(m_pathWayPoints[m_pathWayPoints.Count -1] + direction * distanceRemaining);
				
				m_pathLength += (m_pathWayPoints[m_pathWayPoints.Count -1] - m_pathWayPoints[m_pathWayPoints.Count -2]).magnitude;
				
				distanceRemaining = 0;
			}
		}
	}
	
	/// <summary>
	/// Element a sits at the animation offset plus a times the spacing. As the offset cycles
	/// through 0..spacing, the elements appear to crawl forward. Elements past the path end get
	/// alpha 0, and those in the last two spacings fade out.
	/// </summary>
	private void DrawPath(float power)
	{
		// For example, speed 0.5, spacing 1 and time 3.4 s give 1.7 % 1 = 0.7.
		float animationOffset = (m_pathAnimationSpeed * Time.realtimeSinceStartup) % m_pathElementSpacing;
		
		float firstPoint = 0.0f;
		float firstLength = m_pathWayPoints.Count > 1 ? (m_pathWayPoints[1] - m_pathWayPoints[0]).magnitude : 0.0f;
		
		float alpha = Mathf.Lerp(POWER_ALPHA_MIN, POWER_ALPHA_MAX, power);
		
		for(int a = 0; a < m_pathElements.Length; ++a)
		{
			float distance = animationOffset + a * m_pathElementSpacing;
			// Because firstPoint is 0, this passes any distance above zero. An element exactly at
			// the start (index 0 with offset 0) is hidden.
			if (distance > firstPoint || distance > firstLength)
			{
				bool visible = PlaceElementOnPath(m_pathElements[a], distance);
				if (visible)
				{
					// Within two spacings of the end, the third Easing argument grows from 0 to 2
					// × spacing. With length 10 and spacing 1, an element at 9 passes 9 - 10 + 2 =
					// 1 out of 2.
					if (distance > m_pathLength - 2.0f * m_pathElementSpacing)
						SetElementAlpha(m_pathElements[a], Easing.Apply(alpha, 0.0f, distance - m_pathLength + 2.0f * m_pathElementSpacing, 2.0f * m_pathElementSpacing, EasingType.LINEAR));
					else
						SetElementAlpha(m_pathElements[a], alpha);
					continue;
				}
			}
			SetElementAlpha(m_pathElements[a], 0.0f);
		}
	}
	
	/// <summary>
	/// The marker shows only when the path contains a contact, meaning more than two waypoints, and
	/// sits at the first contact point. A miss or a bounce limit of 0 leaves two waypoints and
	/// hides it.
	/// </summary>
	private void DrawImpact(float power)
	{
		if (m_pathWayPoints.Count > 2)
		{
			float alpha = Mathf.Lerp(POWER_ALPHA_MIN, POWER_ALPHA_MAX, power);
			// Alpha from 0 to 1 becomes a byte: 0.5 gives RoundToInt(127.5) = 128.
			Color32 color = new Color32(255,255,255, (byte)Mathf.RoundToInt((float)255*Mathf.Clamp01(alpha)));
			
			for(int a = 0; a < m_impactVisualColors.Length; ++a)
				m_impactVisualColors[a] = color;
			
			m_impactVisualMesh.colors32 = m_impactVisualColors;
			
			m_impactVisual.transform.position = m_pathWayPoints[1];
			m_impactVisual.gameObject.SetActive(true);
		}
		else
			m_impactVisual.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Walks the segments, subtracting each length until the distance falls inside one, then places
	/// and rotates the element there. For example, segments of 4 and 6 and a distance of 5.5 put it
	/// 1.5 into the second segment. Returns false past m_pathLength or with fewer than two points.
	/// </summary>
	private bool PlaceElementOnPath(PathElement element, float distance)
	{
		if (element == null || m_pathWayPoints == null || m_pathWayPoints.Count < 2 || distance > m_pathLength)
			return false;
		
		for(int a = 1; a < m_pathWayPoints.Count; ++a)
		{
			float currentStepDistance = (m_pathWayPoints[a] - m_pathWayPoints[a-1]).magnitude;
			
			if (distance >= currentStepDistance)
			{
				distance -= currentStepDistance;
				continue;
			}
			else
			{
				Vector3 pos = m_pathWayPoints[a-1] + (m_pathWayPoints[a] - m_pathWayPoints[a-1]).normalized * distance;
				// Z is zeroed so every element lies in the container's plane.
				element.container.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
				
				Vector3 dir = m_pathWayPoints[a] - m_pathWayPoints[a-1];
				element.container.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Rad2Deg * Mathf.Atan2(-dir.x, dir.y));
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Overwrites every vertex color with white at the given alpha. Assigning colors32 back is
	/// needed because filling the array alone does not change the mesh.
	/// </summary>
	private void SetElementAlpha(PathElement element, float alpha)
	{
		if(element == null || element.colors == null)
			return;
		
		Color32 color = new Color32(255,255,255, (byte)Mathf.RoundToInt((float)255*Mathf.Clamp01(alpha)));
		for(int a = 0; a < element.colors.Length; ++a)
			element.colors[a] = color;
		
		element.mesh.colors32 = element.colors;
	}
	
	/// <summary>
	/// Editor view of the last simulation: a cyan sphere at every waypoint after the first.
	/// </summary>
	void OnDrawGizmos()
	{
	    if (m_pathWayPoints == null || m_pathWayPoints.Count <= 1)
	    	return;
	    
		Gizmos.color = Color.cyan;
		for(int a = 1; a < m_pathWayPoints.Count; ++a)
			Gizmos.DrawSphere(m_pathWayPoints[a], 0.1f);
    }
	
	/// <summary>
	/// One pooled path marker: its root object, its own mesh instance and the color buffer pushed
	/// to that mesh.
	/// </summary>
	private class PathElement
	{
		public GameObject container;
		public Mesh mesh;
		public Color32[] colors;
	}
}

/*
 * Maps a time to a value that rises from min to max and back within each cycle. Apply first turns
 * currentTime / cycleTime into a phase by the mode (clamped to 0..1, wrapped, or mirrored), then
 * shapes that phase by the type, using Easing for the curved ones. The Vector3 overload runs the
 * float version per component; the Quaternion, Color and angle overloads get a 0..1 weight from it
 * and interpolate.
 */
using UnityEngine;

public class Pulse
{

	public static float Apply( float min, float max, float currentTime, float cycleTime, PulseType type = PulseType.SINE, PulseMode mode = PulseMode.CLAMP, float param = 1 )
	{
		// A zero cycle would divide by zero, so min is returned instead.
		if( cycleTime == 0 )
			return min;
		
		float amount = 0;
		
		switch( mode )
		{
		case PulseMode.CLAMP:
			amount = Mathf.Clamp01(currentTime / cycleTime);
			break;
		case PulseMode.LOOP:
			amount = (currentTime / cycleTime) % 1;
			break;
		case PulseMode.PING_PONG:
			// Phase runs 0..2 and the second half is mirrored: 1.5 cycles gives 1.5, folded to
			// 0.5.
			amount = (currentTime / cycleTime) % 2;
			
			if( amount > 1 )
				amount = 1 - (amount - 1);
			break;
		}
		
		switch( type )
		{
		case PulseType.LINEAR:
			// Triangle shape: phase 0.25 is halfway up, 0.5 is max, 1 is back at min.
			if( amount < 0.5f )
				return Mathf.Lerp(min, max, amount * 2);
			
			return Mathf.Lerp(max, min, (amount - 0.5f) * 2);
		case PulseType.QUADRATIC:
			if( amount < 0.5f )
				return Easing.Apply(min, max, amount * 2, 1, EasingType.IN_OUT_QUADRATIC);
			
			return Easing.Apply(max, min, (amount - 0.5f) * 2, 1, EasingType.IN_OUT_QUADRATIC);
		case PulseType.CUBIC:
			if( amount < 0.5f )
				return Easing.Apply(min, max, amount * 2, 1, EasingType.IN_OUT_CUBIC);
			
			return Easing.Apply(max, min, (amount - 0.5f) * 2, 1, EasingType.IN_OUT_CUBIC);
		case PulseType.SINE:
			// cos(-π) is -1, so phase 0 gives min; phase 0.5 gives cos(0) = 1, i.e. max.
			return min + (0.5f + Mathf.Cos( amount * 2 * Mathf.PI - Mathf.PI ) / 2) * (max - min);
		case PulseType.SINE_CLIPPED:
			// The range is widened by param times its span on each side, then clamped back, so the
			// wave flattens at min and max; with min 0, max 1 and param 1 it swings from -1 to 2.
			float outAmount = (max - min) * param;
			float min2 = min - outAmount;
			float max2 = max + outAmount;
			return Mathf.Clamp(min2 + (0.5f + Mathf.Cos( amount * 2 * Mathf.PI - Mathf.PI ) / 2) * (max2 - min2), min, max);
		case PulseType.BLIP_EARLY:
			// 앞에 오랜기간 min 이 유지
			float easing = Easing.Apply(0f, 1f, amount, 1, EasingType.OUT_QUADRATIC);
			return min + (0.5f + Mathf.Cos( easing * 2 * Mathf.PI - Mathf.PI ) / 2) * (max - min);
		case PulseType.BLIP_LATE:
			// 뒤에 오랜기간 min 이 유지
			float easing2 = Easing.Apply(0f, 1f, amount, 1, EasingType.IN_QUADRATIC);
			return min + (0.5f + Mathf.Cos( easing2 * 2 * Mathf.PI - Mathf.PI ) / 2) * (max - min);
			
		default:
			// Unknown types return 0, not min.
			return 0;
		}
	}
	
	public static Vector3 Apply( Vector3 min, Vector3 max, float currentTime, float cycleTime, PulseType type = PulseType.LINEAR, PulseMode mode = PulseMode.CLAMP, float param = 1 )
	{
		return new Vector3 (Apply(min.x, max.x, currentTime, cycleTime, type, mode, param), 
		                    Apply(min.y, max.y, currentTime, cycleTime, type, mode, param), 
		                    Apply(min.z, max.z, currentTime, cycleTime, type, mode, param)); 
	}
	
	public static Quaternion Apply( Quaternion min, Quaternion max, float currentTime, float cycleTime, PulseType type = PulseType.LINEAR, PulseMode mode = PulseMode.CLAMP, float param = 1 )
	{
		float amount = Apply(0f, 1f, currentTime, cycleTime, type, mode, param);
		
		return Quaternion.Slerp(min, max, amount);
	}
	
	public static Color Apply( Color min, Color max, float currentTime, float cycleTime, PulseType type = PulseType.LINEAR, PulseMode mode = PulseMode.CLAMP, float param = 1 )
	{
		float amount = Apply(0f, 1f, currentTime, cycleTime, type, mode, param);
		
		return Color.Lerp(min, max, amount);
	}

	public static float ApplyAngle( float min, float max, float currentTime, float cycleTime, PulseType type = PulseType.LINEAR, PulseMode mode = PulseMode.CLAMP, float param = 1 )
	{
		float amount = Apply(0f, 1f, currentTime, cycleTime, type, mode, param);
		
		return Mathf.LerpAngle(min, max, amount);
	}
}

// Callers name the curves EasingType, unqualified.
global using EasingType = Easing.EasingType;
using UnityEngine;

public class Easing
{
	public Easing()
	{
	}

	/// <summary>
	/// Curves are evaluated only when 0 &lt; currentTime &lt; totalTime. The guards return start or
	/// end outside that range, so each case can treat progress as strictly between 0 and 1. Many
	/// cases reassign currentTime and reuse it in the same expression.
	/// </summary>
	public static float Apply(float start, float end, float currentTime, float totalTime, Easing.EasingType easingType= Easing.EasingType.LINEAR, float param = 1f)
	{
		// This is checked first, so a zero duration returns end even when currentTime is 0, and no
		// case ever divides by zero.
		if (totalTime == 0f)
		{
			return end;
		}
		if (currentTime < 0f || currentTime == 0f)
		{
			return start;
		}
		if (currentTime >= totalTime)
		{
			return end;
		}
		// change may be negative, so every curve also runs from a larger start down to a smaller
		// end.
		float change = end - start;
		switch (easingType)
		{
			case Easing.EasingType.IN_QUADRATIC:
			{
				// The assignment turns currentTime into progress before the second factor reads
				// it. Example: start 0, end 10, currentTime 1 and totalTime 2 give 10 * 0.5 * 0.5
				// = 2.5.
				return change * (currentTime /= totalTime) * currentTime + start;
			}
			case Easing.EasingType.OUT_QUADRATIC:
			{
				return -change * (currentTime /= totalTime) * (currentTime - 2f) + start;
			}
			case Easing.EasingType.IN_OUT_QUADRATIC:
			{
				// IN_OUT curves scale time to 0..2. Each half covers half the change, so at the
				// midpoint the value is start + change/2.
				if ((currentTime /= totalTime / 2f) < 1f)
				{
					return change / 2f * currentTime * currentTime + start;
				}
				// Progress is 1..2 here, and subtracting 1 maps it to 0..1. At 0 the bracket is
				// -1, giving start + change/2, and at 1 it is -2, giving end.
				return -change / 2f * ((currentTime -= 1f) * (currentTime - 2f) - 1f) + start;
			}
			case Easing.EasingType.IN_CUBIC:
			{
				return change * (currentTime /= totalTime) * currentTime * currentTime + start;
			}
			case Easing.EasingType.OUT_CUBIC:
			{
				// Progress minus 1 lies in -1..0, so the bracket rises from 0 to 1. At progress
				// 0.5 it is -0.125 + 1 = 0.875.
				return change * ((currentTime = currentTime / totalTime - 1f) * currentTime * currentTime + 1f) + start;
			}
			case Easing.EasingType.IN_OUT_CUBIC:
			{
				if ((currentTime /= totalTime / 2f) < 1f)
				{
					return change / 2f * currentTime * currentTime * currentTime + start;
				}
				return change / 2f * ((currentTime -= 2f) * currentTime * currentTime + 2f) + start;
			}
			case Easing.EasingType.IN_SINE:
			{
				// The sine cases do not reassign currentTime. The cosine falls from 1 toward 0 as
				// progress nears 1, so the value rises from start toward end.
				return change * (1f - Mathf.Cos(currentTime / totalTime * 1.57079637f)) + start;
			}
			case Easing.EasingType.OUT_SINE:
			{
				return change * Mathf.Sin(currentTime / totalTime * 1.57079637f) + start;
			}
			case Easing.EasingType.IN_OUT_SINE:
			{
				return change / 2f * (1f - Mathf.Cos(3.14159274f * currentTime / totalTime)) + start;
			}
			case Easing.EasingType.IN_EXPONENTIAL:
			{
				// Near progress 0 the power is about 2^-10, so the first value after the start
				// guard is about start + change/1024 rather than exactly start.
				return change * Mathf.Pow(2f, 10f * (currentTime / totalTime - 1f)) + start;
			}
			case Easing.EasingType.OUT_EXPONENTIAL:
			{
				return change * (-Mathf.Pow(2f, -10f * currentTime / totalTime) + 1f) + start;
			}
			case Easing.EasingType.IN_OUT_EXPONENTIAL:
			{
				if ((currentTime /= totalTime / 2f) < 1f)
				{
					return change / 2f * Mathf.Pow(2f, 10f * (currentTime - 1f)) + start;
				}
				// In the second half, progress 1..2 becomes 0..1, so the bracket runs from 1 to
				// nearly 2.
				currentTime -= 1f;
				return change / 2f * (-Mathf.Pow(2f, -10f * currentTime) + 2f) + start;
			}
			case Easing.EasingType.IN_CIRCULAR:
			{
				return change * (1f - Mathf.Sqrt(1f - (currentTime /= totalTime) * currentTime)) + start;
			}
			case Easing.EasingType.OUT_CIRCULAR:
			{
				return change * Mathf.Sqrt(1f - (currentTime = currentTime / totalTime - 1f) * currentTime) + start;
			}
			case Easing.EasingType.IN_OUT_CIRCULAR:
			{
				if ((currentTime /= totalTime / 2f) < 1f)
				{
					return change / 2f * (1f - Mathf.Sqrt(1f - currentTime * currentTime)) + start;
				}
				return change / 2f * (Mathf.Sqrt(1f - (currentTime -= 2f) * currentTime) + 1f) + start;
			}
			case Easing.EasingType.IN_ELASTIC:
			{
				// The oscillation period grows with totalTime and param. With totalTime 2 and
				// param 1 it is 0.6 time units, and shift is a quarter of that.
				float period = totalTime * 0.3f * param;
				float amplitude = change;
				float shift = period / 4f;
				// Like the other curves, the ELASTIC cases divide currentTime by totalTime, so
				// their output follows the textbook curve for any totalTime.
				return -(amplitude * Mathf.Pow(2f, 10f * (currentTime = currentTime / totalTime - 1f)) * Mathf.Sin((currentTime * totalTime - shift) * 6.28318548f / period)) + start;
			}
			case Easing.EasingType.OUT_ELASTIC:
			{
				float period = totalTime * 0.3f * param;
				float amplitude = change;
				float shift = period / 4f;
				// currentTime * totalTime turns progress back into elapsed time, so period and
				// shift share the units of totalTime. The decaying wave is added to change, so the
				// curve settles at end.
				return amplitude * Mathf.Pow(2f, -10f * (currentTime /= totalTime)) * Mathf.Sin((currentTime * totalTime - shift) * 6.28318548f / period) + change + start;
			}
			case Easing.EasingType.IN_OUT_ELASTIC:
			{
				float period = totalTime * 0.3f * 1.5f * param;
				float amplitude = change;
				float shift = period / 4f;
				// This test compares the time scaled to 0..2 with 1.
				if ((currentTime /= totalTime / 2f) < 1f)
				{
					float single9 = -0.5f;
					float single10 = amplitude;
					float single11 = 2f;
					float single12 = 10f;
					float single13 = currentTime - 1f;
					currentTime = single13;
					return single9 * (single10 * Mathf.Pow(single11, single12 * single13) * Mathf.Sin((currentTime * totalTime - shift) * 6.28318548f / period)) + start;
				}
				float single14 = amplitude;
				float single15 = 2f;
				float single16 = -10f;
				float single17 = currentTime - 1f;
				currentTime = single17;
				return single14 * Mathf.Pow(single15, single16 * single17) * Mathf.Sin((currentTime * totalTime - shift) * 6.28318548f / period) * 0.5f + change + start;
			}
			case Easing.EasingType.IN_BACK:
			{
				// param scales the overshoot. With param 0 the bracket reduces to currentTime and
				// the curve equals IN_CUBIC. With param 1 the bracket is negative below progress
				// of about 0.63, so the value first dips past start.
				float overshoot = 1.70158f * param;
				return change * (currentTime /= totalTime) * currentTime * ((overshoot + 1f) * currentTime - overshoot) + start;
			}
			case Easing.EasingType.OUT_BACK:
			{
				float overshoot = 1.70158f * param;
				// This is the same overshoot mirrored: the value passes end before settling back
				// onto it.
				return change * ((currentTime = currentTime / totalTime - 1f) * currentTime * ((overshoot + 1f) * currentTime + overshoot) + 1f) + start;
			}
			case Easing.EasingType.IN_OUT_BACK:
			{
				float overshoot = 1.70158f * param;
				if ((currentTime /= totalTime / 2f) < 1f)
				{
					float single21 = change / 2f;
					float single22 = currentTime * currentTime;
					// The in-out form widens the overshoot by 1.525, and each branch scales it
					// exactly once before using it.
					float single23 = overshoot * 1.525f;
					overshoot = single23;
					return single21 * (single22 * ((single23 + 1f) * currentTime - overshoot)) + start;
				}
				float single24 = change / 2f;
				float single25 = currentTime - 2f;
				currentTime = single25;
				float single26 = single25 * currentTime;
				float single27 = overshoot * 1.525f;
				overshoot = single27;
				return single24 * (single26 * ((single27 + 1f) * currentTime + overshoot) + 2f) + start;
			}
			case Easing.EasingType.IN_BOUNCE:
			{
				// IN_BOUNCE mirrors OUT_BOUNCE in time and value: the bounce from 0 to change is run
				// backwards and subtracted from change.
				return change - Easing.Apply(0f, change, totalTime - currentTime, totalTime, Easing.EasingType.OUT_BOUNCE, param) + start;
			}
			case Easing.EasingType.OUT_BOUNCE:
			{
				// Progress is split into four intervals, each one a parabola. With param 1 and
				// progress 0.2, the first interval gives 7.5625 * 0.04 = 0.3025 of change.
				if ((currentTime /= totalTime) < 0.363636374f)
				{
					return change * (param * 7.5625f * currentTime * currentTime) + start;
				}
				if (currentTime < 0.7272727f)
				{
					float single28 = change;
					float single29 = param * 7.5625f;
					// Each later interval recentres progress on its middle. There the value is
					// 0.75, 0.9375 or 0.984375 of change, and it rises on both sides.
					float single30 = currentTime - 0.545454562f;
					currentTime = single30;
					return single28 * (single29 * single30 * currentTime + 0.75f) + start;
				}
				if (currentTime < 0.909090936f)
				{
					float single31 = change;
					float single32 = param * 7.5625f;
					float single33 = currentTime - 0.818181813f;
					currentTime = single33;
					return single31 * (single32 * single33 * currentTime + 0.9375f) + start;
				}
				float single34 = change;
				float single35 = param * 7.5625f;
				float single36 = currentTime - 0.954545438f;
				currentTime = single36;
				return single34 * (single35 * single36 * currentTime + 0.984375f) + start;
			}
			case Easing.EasingType.IN_OUT_BOUNCE:
			{
				// Each half calls the full-duration bounce at doubled time. The recursive calls
				// return values from 0 to change, which are halved and offset here.
				if (currentTime < totalTime / 2f)
				{
					// currentTime is below totalTime/2 here, so the doubled time stays within the
					// full bounce duration.
					return Easing.Apply(0f, change, currentTime * 2f, totalTime, Easing.EasingType.IN_BOUNCE, param) * 0.5f + start;
				}
				return Easing.Apply(0f, change, currentTime * 2f - totalTime, totalTime, Easing.EasingType.OUT_BOUNCE, param) * 0.5f + change * 0.5f + start;
			}
			case Easing.EasingType.LINEAR:
			{
				return change * (currentTime / totalTime) + start;
			}
			default:
			{
				// An EasingType value outside the listed members yields 0, not start or end.
				return 0f;
			}
		}
	}

	/// <summary>
	/// Each axis eases separately with the same curve, so an overshooting curve overshoots on every
	/// axis independently.
	/// </summary>
	public static Vector3 Apply(Vector3 start, Vector3 end, float currentTime, float totalTime, Easing.EasingType easingType= Easing.EasingType.LINEAR, float param = 1f)
	{
		return new Vector3(Easing.Apply(start.x, end.x, currentTime, totalTime, easingType, param), Easing.Apply(start.y, end.y, currentTime, totalTime, easingType, param), Easing.Apply(start.z, end.z, currentTime, totalTime, easingType, param));
	}
	/// <summary>
	/// The curve is run on 0..1 and used as the Slerp factor. Slerp clamps that factor, so BACK and
	/// ELASTIC overshoot is cut off at start and end.
	/// </summary>
	public static Quaternion Apply(Quaternion start, Quaternion end, float currentTime, float totalTime, Easing.EasingType easingType= Easing.EasingType.LINEAR, float param = 1f) {
		float get = Apply(0f, 1f, currentTime, totalTime , easingType , param );
        return Quaternion.Slerp(start, end, get);		
	}
	

	public static Color Apply(Color start, Color end, float currentTime, float totalTime, Easing.EasingType easingType= Easing.EasingType.LINEAR, float param = 1f) {
		float get = Apply(0f, 1f, currentTime, totalTime , easingType , param );
        return Color.Lerp(start, end, get);		
	}
	
	/// <summary>
	/// LerpAngle takes the shorter way round, so easing from 350 to 10 degrees moves 20 degrees
	/// through 360 instead of back by 340.
	/// </summary>
	public static float ApplyAngle(float start, float end, float currentTime, float totalTime, Easing.EasingType easingType= Easing.EasingType.LINEAR, float param = 1f)
	{
		float get = Easing.Apply(0f, 1f, currentTime, totalTime, easingType, param);
		return Mathf.LerpAngle(start, end, get);
	}

	public enum EasingType
	{
		IN_QUADRATIC,
		OUT_QUADRATIC,
		IN_OUT_QUADRATIC,
		IN_CUBIC,
		OUT_CUBIC,
		IN_OUT_CUBIC,
		IN_SINE,
		OUT_SINE,
		IN_OUT_SINE,
		IN_EXPONENTIAL,
		OUT_EXPONENTIAL,
		IN_OUT_EXPONENTIAL,
		IN_CIRCULAR,
		OUT_CIRCULAR,
		IN_OUT_CIRCULAR,
		IN_ELASTIC,
		OUT_ELASTIC,
		IN_OUT_ELASTIC,
		IN_BACK,
		OUT_BACK,
		IN_OUT_BACK,
		IN_BOUNCE,
		OUT_BOUNCE,
		IN_OUT_BOUNCE,
		LINEAR
	}
}

/// <summary>
/// The shape of one pulse cycle in Pulse.Apply.
/// </summary>
public enum PulseType
{
	LINEAR,
	QUADRATIC,
	CUBIC,
	SINE,
	SINE_CLIPPED,
	BLIP_EARLY,
	BLIP_LATE
}

/// <summary>
/// What Pulse.Apply does past the first cycle: hold the end (CLAMP), start over (LOOP) or run
/// back and forth (PING_PONG).
/// </summary>
public enum PulseMode
{
	CLAMP,
	LOOP,
	PING_PONG
}

namespace DrariRio.Misc {
public class CPU_time {
    private ulong startTime;
    private ulong lastTime;
    private float freq;
	public CPU_time() {
        // Takes the counter frequency and the start reading at construction, so timing starts when
        // the object is created.
        freq = Module1.Getfreq();
        startTime = (ulong)Module1.Cputime();
		lastTime = startTime;
    }
	// Seconds since the object was created.
	public float elapsedTime() {
		return (float)((ulong)Module1.Cputime() - startTime) / freq;
	}
	// True once t seconds have passed since the last time it answered true (or since creation);
	// the interval then starts again.
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	public bool expiredTime(float t) {
		ulong now = (ulong)Module1.Cputime();
		if ((float)(now - lastTime) / freq < t) {
			return false;
		}
		lastTime = now;
		return true;
	}
}

}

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
}

}

// Stand-in for the game's own HTTP server (see README).
public static class Program {
    public static int Main(string[] args) {
        return 0;
    }
}

// The start: does the engine's part of booting the game (see README).
public static class Program {
    public static int Main(string[] args) {
        return 0;
    }
}

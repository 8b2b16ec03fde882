/// <summary>
/// Something that can be run and asked whether it is completed.
/// </summary>
public interface ITutorial
{
    bool IsCompleted();
    void Run();
}

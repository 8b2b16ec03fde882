/// <summary>
/// A paged view that PageBullets can switch.
/// </summary>
public interface ISelectPageTarget
{
    void SelectPage(int pageIndex);
}

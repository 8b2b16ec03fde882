/// <summary>
/// One currency or item amount reported to analytics.
/// </summary>
public class IAPProductCurrency
{
    private string _type;
    private string _name;
    private int _amount;

    public IAPProductCurrency(string type, string name, int amount)
    {
        _type = type;
        _name = name;
        _amount = amount;
    }

    public string GetProductType { get { return _type; } }
    public string GetProductName { get { return _name; } }
    public int GetProcutAmount { get { return _amount; } }
}

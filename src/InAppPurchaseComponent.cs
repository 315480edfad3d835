using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A product sold through the platform's store (tag "iap"): a gem pack or an offer's bundle. The
/// data gives its SKU, platform, usual price and contents; the store fills in the price it charges.
/// </summary>
public class InAppPurchaseComponent : BaseComponent
{
    public string SkuName;
    public string Platform;
    public bool Available;
    public double DefaultMSRP;
    public int PremiumCurrencyAmount;
    public string IconName;
    public string ItemName;
    public string ItemDescription;
    public string CardGrantTemplateId;
    public List<Grant> Contents = new List<Grant>();

    // Set by the store manager that lists the product.
    public string EntityTemplateId;
    public string FormattedPrice;
    public string CurrencySymbol;
    public string CurrencyCode;
    public double Price;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>(componentData);
        fields.Remove("Contents");
        base.InitializeComponent(entityName, fields);
        EntityTemplateId = entityName;
        Contents = new List<Grant>();
        List<object> contents = componentData.GetOrDefault("Contents") as List<object>;
        if (contents != null)
        {
            foreach (object grantData in contents)
            {
                Contents.Add(Grant.CreateFromData(grantData as Dictionary<string, object>));
            }
        }
    }

    /// <summary>
    /// Reads the currency and amount out of the store's FormattedPrice, e.g. "$4.99" gives USD and
    /// 4.99, "4,99 €" gives EUR and 4.99.
    /// </summary>
    public void DeriveCurrencyCodeAndPrice()
    {
        if (string.IsNullOrEmpty(FormattedPrice))
        {
            return;
        }
        string symbol = "";
        string number = "";
        foreach (char c in FormattedPrice)
        {
            if (char.IsDigit(c) || c == '.' || c == ',')
            {
                number += c;
            }
            else if (!char.IsWhiteSpace(c))
            {
                symbol += c;
            }
        }
        CurrencySymbol = symbol;
        switch (symbol)
        {
            case "€":
                CurrencyCode = "EUR";
                break;
            case "£":
                CurrencyCode = "GBP";
                break;
            case "¥":
                CurrencyCode = "JPY";
                break;
            default:
                CurrencyCode = "USD";
                break;
        }
        // The last '.' or ',' followed by two digits is the decimal mark; any other is grouping.
        int mark = number.LastIndexOfAny(new char[] { '.', ',' });
        if (mark >= 0 && number.Length - mark - 1 == 2)
        {
            number = number.Substring(0, mark).Replace(".", "").Replace(",", "") + "." + number.Substring(mark + 1);
        }
        else
        {
            number = number.Replace(".", "").Replace(",", "");
        }
        double price;
        if (double.TryParse(number, NumberStyles.Number, CultureInfo.InvariantCulture, out price))
        {
            Price = price;
        }
    }
}

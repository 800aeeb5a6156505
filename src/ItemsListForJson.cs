/// <summary>
/// Holds five weapon-holder entries plus head, bracelet, cape and skin, each a plain settable
/// string property.
/// </summary>
public class ItemsListForJson {
    public string WepHolderLInner { get; set; }
    public string WepHolderLOuter { get; set; }

    public string WepHolderRInner { get; set; }
    public string WepHolderROuter { get; set; }

    public string WepHolder2Handed { get; set; }

    public string head { get; set; }

    public string bracelet { get; set; }

    public string cape { get; set; }

    public string skin { get; set; }
}

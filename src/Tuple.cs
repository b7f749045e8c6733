/*
 * Mutable holders for two, three, six, seven or eight typed values, shaped for XmlSerializer. Each
 * form has a parameterless constructor and a filling one, and exposes its values as public get/set
 * properties written as XML attributes named Item1 upward. Because attributes hold only simple
 * values, the item types must be ones XmlSerializer can write as text, such as numbers, strings or
 * enums.
 */
using System;
using System.Xml.Serialization;

public class Tuple<T1, T2, T3, T4, T5, T6> {
    public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6) {
        this.item1 = item1;
        this.item2 = item2;
        this.item3 = item3;
        this.item4 = item4;
        this.item5 = item5;
        this.item6 = item6;
    }
    /// <summary>
    /// Needed by XmlSerializer, which creates the object empty and then fills the properties.
    /// </summary>
    public Tuple() { }
    
    /// <summary>
    /// Saved XML uses this attribute name, not the property name, so renaming the property leaves
    /// the XML unchanged but changing the string does not.
    /// </summary>
    [XmlAttribute("Item1")]
    public T1 item1 { get; set; }

    [XmlAttribute("Item2")]
    public T2 item2 { get; set; }
    [XmlAttribute("Item3")]
    public T3 item3 { get; set; }

    [XmlAttribute("Item4")]
    public T4 item4 { get; set; }

    [XmlAttribute("Item5")]
    public T5 item5 { get; set; }
    [XmlAttribute("Item6")]
    public T6 item6 { get; set; }
}

public class Tuple<T1, T2, T3, T4, T5, T6,T7> {
    public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6,T7 item7) {
        this.item1 = item1;
        this.item2 = item2;
        this.item3 = item3;
        this.item4 = item4;
        this.item5 = item5;
        this.item6 = item6;
        this.item7 = item7;
    }
    public Tuple() { }

    [XmlAttribute("Item1")]
    public T1 item1 { get; set; }

    [XmlAttribute("Item2")]
    public T2 item2 { get; set; }
    [XmlAttribute("Item3")]
    public T3 item3 { get; set; }

    [XmlAttribute("Item4")]
    public T4 item4 { get; set; }

    [XmlAttribute("Item5")]
    public T5 item5 { get; set; }
    [XmlAttribute("Item6")]
    public T6 item6 { get; set; }
    [XmlAttribute("Item7")]
    public T7 item7 { get; set; }
}

public class Tuple<T1, T2, T3, T4, T5, T6, T7,T8> {
    public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7,T8 item8) {
        this.item1 = item1;
        this.item2 = item2;
        this.item3 = item3;
        this.item4 = item4;
        this.item5 = item5;
        this.item6 = item6;
        this.item7 = item7;
        this.item8 = item8;
    }
    public Tuple() { }

    [XmlAttribute("Item1")]
    public T1 item1 { get; set; }

    [XmlAttribute("Item2")]
    public T2 item2 { get; set; }
    [XmlAttribute("Item3")]
    public T3 item3 { get; set; }

    [XmlAttribute("Item4")]
    public T4 item4 { get; set; }

    [XmlAttribute("Item5")]
    public T5 item5 { get; set; }
    [XmlAttribute("Item6")]
    public T6 item6 { get; set; }
    [XmlAttribute("Item7")]
    public T7 item7 { get; set; }
    [XmlAttribute("Item8")]
    public T8 item8 { get; set; }
}

/// <summary>
/// Two-item form; item2 is set in place (ammunition counts).
/// </summary>
public class Tuple<T1, T2> {
    public Tuple(T1 item1, T2 item2) {
        this.item1 = item1;
        this.item2 = item2;
    }
    /// <summary>
    /// Parameterless constructor for XmlSerializer; the items keep their type defaults until
    /// filled.
    /// </summary>
    public Tuple() { }

    [XmlAttribute("Item1")]
    public T1 item1 { get; set; }

    [XmlAttribute("Item2")]
    public T2 item2 { get; set; }
}

/// <summary>
/// Three-item form; saved with the battle (army composition), so its setters are public for the XmlSerializer.
/// </summary>
public class Tuple<T1, T2, T3> {
    public Tuple(T1 item1, T2 item2, T3 item3) {
        this.item1 = item1;
        this.item2 = item2;
        this.item3 = item3;
    }
    /// <summary>
    /// As in every form here, the serializer fills the items through the setters after this
    /// constructor runs.
    /// </summary>
    public Tuple() { }

    [XmlAttribute("Item1")]
    public T1 item1 { get; set; }

    [XmlAttribute("Item2")]
    public T2 item2 { get; set; }
    [XmlAttribute("Item3")]
    public T3 item3 { get; set; }
}

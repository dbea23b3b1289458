using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// XML tools
/// </summary>
public static class XmlTools
{
    /// <summary>
    /// Try to extract the value of an attribute, return empty string on null
    /// </summary>
    public static string tryGetAttribute(XmlAttribute x, string def = "")
    {
        if (x != null)
            return x.Value;
        else
            return def;
    }

    /// <summary>
    /// Try to extract the value of an attribute, return 0 on syntax error
    /// </summary>
    public static int tryGetAttributeInt(XmlAttribute x, int defaultvalue = 0, bool dolog = true)
    {
        // An attribute that is present but empty also yields defaultvalue, never a parse attempt
        // or a warning.
        var temp = tryGetAttribute(x);
        if(temp == "")
            return defaultvalue;
        // Convert.ToInt32 parses with the current culture; any failure, including overflow, falls
        // back to defaultvalue.
        try { return Convert.ToInt32(temp); }
        catch(Exception)
        { 
            // x cannot be null here, since a null attribute gives "" and returns above.
            if(dolog)
                Debug.LogWarning("Error reading " + x.Name + ": " + "Not a valid number " + temp);
            return defaultvalue;
        }
    } // tryGetAttributeInt

    /// <summary>
    /// Try to extract the value of an attribute, return 0 on syntax error
    /// </summary>
    public static float tryGetAttributeFloat(XmlAttribute x, float defaultvalue = 0, bool dolog = true)
    {
        var temp = tryGetAttribute(x);
        if (temp == "")
            return defaultvalue;
        // The data files write a dot as decimal separator, whatever the system's culture.
        try { return Convert.ToSingle(temp, CultureInfo.InvariantCulture); }
        catch (Exception)
        {
            if (dolog)
                Debug.LogWarning("Error reading " + x.Name + ": " + "Not a valid float number " + temp);
            return defaultvalue;
        }
    } // tryGetAttributeFloat


    /// <summary>
    /// Try to extract the value of a child, return defaultvalue on syntax error
    /// </summary>
    public static int tryGetChildInt(XmlNode x, string name, int defaultvalue = 0, bool dolog = true)
    {
        if (x == null)
            return defaultvalue;
        // name is an XPath expression, so only the first matching child is read.
        XmlNode child = x.SelectSingleNode(name);
        if (child == null)
            return defaultvalue;
        var current = child.InnerText;
        // Unlike the attribute readers, empty inner text is not caught early: it fails to parse,
        // logs and returns defaultvalue.
        try { return Convert.ToInt32(current); }
        catch (Exception)
        {
            if (dolog)
                Debug.LogWarning("Error reading " + x.Name + "/" + name + ": " + "Not a valid number " + current);
            return defaultvalue;
        }
    } // tryGetChildInt

    /// <summary>
    /// Try to extract the value of a child, return defaultvalue on syntax error
    /// </summary>
    public static float tryGetChildFloat(XmlNode x, string name, float defaultvalue = 0, bool dolog = true)
    {
        if (x == null)
            return defaultvalue;
        XmlNode child = x.SelectSingleNode(name);
        if (child == null)
            return defaultvalue;
        var current = child.InnerText;
        try { return Convert.ToSingle(current, CultureInfo.InvariantCulture); }
        catch (Exception)
        {
            if (dolog) 
                Debug.LogWarning("Error reading " + x.Name + "/" + name + ": " + "Not a valid number " + current);
            return defaultvalue;
        }
    } // tryGetChildFloat


    /// <summary>
    /// Try to extract the value of a node innertext as int, return 0 on syntax error
    /// </summary>
    public static int tryGetInnertextInt(XmlNode x, int defaultvalue = 0, bool dolog = true)
    {
        if (x == null)
            return defaultvalue;
        // InnerText joins all descendant text, so a node with nested elements rarely parses as a
        // number.
        var current = x.InnerText;
        try { return Convert.ToInt32(current); }
        catch (Exception)
        {
            if (dolog)
                Debug.LogWarning("Error reading " + x.Name + " innertext: Not a valid int " + current);
            return defaultvalue;
        }
    } // tryGetInnertextInt

    /// <summary>
    /// Try to extract the value of a node innertext as float, return 0 on syntax error
    /// </summary>
    public static float tryGetInnertextFloat(XmlNode x, float defaultvalue = 0, bool dolog = true)
    {
        if (x == null)
            return defaultvalue;
        var current = x.InnerText;
        // A dot is the decimal separator, as in tryGetAttributeFloat.
        try { return Convert.ToSingle(current, CultureInfo.InvariantCulture); }
        catch (Exception)
        {
            if (dolog)
                Debug.LogWarning("Error reading " + x.Name + " innertext: Not a valid float " + current);
            return defaultvalue;
        }
    } // tryGetInnertextFloat

    /// <summary>
    /// Try to extract the value of a child, return "" or defaulvalue on nonexisting child
    /// </summary>
    public static string tryGetChild(XmlNode x, string name, string defaultvalue = "", bool dolog = true)
    {
        if (x == null)
            return defaultvalue;
        XmlNode y = x.SelectSingleNode(name);
        // A child that exists with empty text returns "", not defaultvalue; dolog is never used.
        if (y == null)
            return defaultvalue;

        return y.InnerText;
    } // tryGetChild
   
} // XmlTools

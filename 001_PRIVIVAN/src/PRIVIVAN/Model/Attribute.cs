/*
 * Holds an integer value together with a fractional remainder, both stored as XML attributes.
 * Setting fraction carries whole units into val and keeps only the remainder: setting 2.5 adds 2
 * to val and leaves 0.5, and setting -1.5 subtracts 1 and leaves -0.5.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model
{
[Serializable]
public class Attribute : ISaveLoad
{
    private int _val;
    
    private float _frac;

    [XmlAttribute("val")]
    public int val
    {
        get
        {
            return _val;
        }
        set
        {
            _val = value;
        }
    }

    [XmlAttribute("fraction")]
    public float fraction
    {
        get
        {
            return _frac;
        }
        set
        {
            _frac = value;
            if (Mathf.Abs(_frac) >= 1)
            {
                // Floor suits positive values. Negative values use the ceiling so the remainder
                // keeps its sign: -1.5 gives -1 rather than -2.
                int delta = Mathf.FloorToInt(_frac);
                if (_frac<0)
                {
                    delta = Mathf.CeilToInt(fraction);
                }
                _val += delta;
                _frac -= delta;
            }
        }
    }

    public Attribute()
    {
        _val = 0;
        _frac = 0f;
    }
    
    public Attribute(int xval)
    {
        _val = xval;
        _frac = 0f;
    }
        
    public void doSave(){

    }
    
    public void doLoad(){

    }
}

}

/*
 * Stores an int, raising onValueChanged on real changes before storing, so listeners reading value
 * still see the old one.
 */
using UnityEngine;

public class SharedInt : MonoBehaviour
{
    public IntEvent onValueChanged = null!;
    private int _value;
    public int value
    {
        get { return _value;}
        set
        {
            if (value != _value && onValueChanged)
            {
                onValueChanged.Raise(value);
            }
            _value = value;
        }
    }
}

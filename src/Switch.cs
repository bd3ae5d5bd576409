using UnityEngine;

/// <summary>
/// A settings switch. It flips isOn when tapped, then the menu's OnSwitchClick saves it.
/// </summary>
public class Switch : MonoBehaviour
{
    public bool isOn;
}

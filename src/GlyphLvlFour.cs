/*
 * Empty subclass of SwitchToggle that adds nothing to its inherited behaviour.
 */
using UnityEngine;

public class GlyphLvlFour : SwitchToggle 
{
}

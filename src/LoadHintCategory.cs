/*
 * A hint category asset whose localized title appears above a hint's text.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Load Hint Category")]
public class LoadHintCategory : ScriptableObject
{
    public LocalizedText Title;
}

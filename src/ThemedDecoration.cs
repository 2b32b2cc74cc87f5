/*
 * A decoration shown only when the chunk's theme belongs to its theme group; when shown, it
 * enables one child variation. A parent spawner's forced index wins. Otherwise play mode draws an
 * index from DecorationVariationRandomizer, and edit mode falls back to the first variation when
 * several are active.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class ThemedDecoration : MonoBehaviour
{
	[FormerlySerializedAs("theme")]
	[SerializeField]
	private ThemeGroup themeGroup;

	public ThemeGroup ThemeGroup
	{
		get
		{
			return themeGroup;
		}
		set
		{
			themeGroup = value;
		}
	}

	public void UpdateVisibility(Theme currentThemeVariation, LevelChunk chunk)
	{
		bool shouldBeVisible = currentThemeVariation.ThemeGroup == themeGroup;
		base.gameObject.SetActive(shouldBeVisible);
		if (shouldBeVisible)
		{
			UpdateVariation(chunk);
		}
	}

	private void UpdateVariation(LevelChunk chunk)
	{
		// includeInactive makes hidden variations count, so they can be switched on.
		DecorationVariation[] variations = GetComponentsInChildren<DecorationVariation>(includeInactive: true);
		if (!Application.isPlaying)
		{
			if (variations.ToList().FindAll(x => x.gameObject.activeSelf).Count > 1)
			{
				SetSelectedVariation(variations, 0);
			}
		}
		LevelChunkSpawner parentSpawner = GetComponentInParent<LevelChunkSpawner>();
		if (parentSpawner != null && parentSpawner.ForceVariationIndex != -1)
		{
			// An out-of-range index only logs a warning and falls through to the usual choice.
			if (parentSpawner.ForceVariationIndex >= variations.Length)
			{
				Debug.LogWarning("Forced variation index out of bounds!", this);
			}
			else
			{
				SetSelectedVariation(variations, parentSpawner.ForceVariationIndex);
				return;
			}
		}
		if (Application.isPlaying)
		{
			SetSelectedVariation(variations, DecorationVariationRandomizer.GetRandomVariationIndex(chunk, variations));
		}
	}

	/// <summary>
	/// Enables exactly the variation at index and disables all the others.
	/// </summary>
	private void SetSelectedVariation(DecorationVariation[] variations, int index)
	{
		for (int i = 0; i < variations.Length; i++)
		{
			variations[i].gameObject.SetActive(i == index);
		}
	}
}

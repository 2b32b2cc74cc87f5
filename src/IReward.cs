/*
 * Contract for a reward: its title, widget prefab, sprite, sound override, settable requirement
 * and status. It also exposes two sequences of related rewards, Prerequisites and
 * RequiredRewardShows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IReward
{
  LocalizedText RewardTitle { get; }
  RewardWidget RewardWidgetPrefab { get; }
  Sprite RewardSprite { get; }
  RewardRequirement RewardRequirement { get; set; }
  RewardStatus RewardStatus { get; set; }

  IEnumerable<IReward> Prerequisites { get; }
  IEnumerable<IReward> RequiredRewardShows { get; }
  AudioSource RewardSoundOverride { get; }
}

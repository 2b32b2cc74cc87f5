using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bonuses to the plane controller settings, one summed value per statistic. Planes, skins and
/// upgrades each hold one: a skin's cumulative list adds its plane's, and PlaneControllerSettings
/// adds the equipped upgrades' before adding them all to its base values. A statistic without an
/// entry adds 0.
/// </summary>
[Serializable]
public class PlaneStatsList
{
    [Serializable]
    public class Stat
    {
        public PlaneStatistic Statistic;
        public float Value;
    }

    /// <summary>
    /// The statistics whose bonuses make up each metric shown on plane select.
    /// </summary>
    private static readonly Dictionary<PlaneStatisticMetric, PlaneStatistic[]> metricStatistics = new Dictionary<PlaneStatisticMetric, PlaneStatistic[]>
    {
        { PlaneStatisticMetric.Speed, new[] { PlaneStatistic.Acceleration, PlaneStatistic.MaxEngineSpeed } },
        { PlaneStatisticMetric.Agility, new[] { PlaneStatistic.SteerSpeed, PlaneStatistic.LoopingSpeed } },
        { PlaneStatisticMetric.Fill, new[] { PlaneStatistic.WaterFillSpeed, PlaneStatistic.WaterTankAmmoMax } },
    };

    /// <summary>
    /// Lowest and highest metric values among all planes and skins, set by Initialize.
    /// </summary>
    private static readonly Dictionary<PlaneStatisticMetric, float> metricMinValues = new Dictionary<PlaneStatisticMetric, float>();
    private static readonly Dictionary<PlaneStatisticMetric, float> metricMaxValues = new Dictionary<PlaneStatisticMetric, float>();

    [SerializeField] private List<Stat> stats = new List<Stat>();

    /// <summary>
    /// Finds the range of every metric over all planes and their skins, which GetMetricFactor
    /// maps to 0..1. Runs after the planes are loaded.
    /// </summary>
    public static void Initialize()
    {
        metricMinValues.Clear();
        metricMaxValues.Clear();

        foreach (Plane plane in Plane.LoadAll())
        {
            IncludeInMetricRanges(plane.Stats);
            foreach (PlaneSkin skin in plane.Skins)
            {
                IncludeInMetricRanges(skin.CumulativeStats);
            }
        }
    }

    private static void IncludeInMetricRanges(PlaneStatsList list)
    {
        if (list == null)
        {
            return;
        }

        foreach (PlaneStatisticMetric metric in metricStatistics.Keys)
        {
            float value = list.GetMetricValue(metric);
            float min;
            float max;
            metricMinValues[metric] = metricMinValues.TryGetValue(metric, out min) ? Mathf.Min(min, value) : value;
            metricMaxValues[metric] = metricMaxValues.TryGetValue(metric, out max) ? Mathf.Max(max, value) : value;
        }
    }

    /// <summary>
    /// Adds every bonus of the other list to this one; a null list adds nothing.
    /// </summary>
    public void AddStats(PlaneStatsList other)
    {
        if (other == null)
        {
            return;
        }

        foreach (Stat stat in other.stats)
        {
            Stat existing = stats.Find(x => x.Statistic == stat.Statistic);
            if (existing == null)
            {
                stats.Add(new Stat { Statistic = stat.Statistic, Value = stat.Value });
            }
            else
            {
                existing.Value += stat.Value;
            }
        }
    }

    /// <summary>
    /// Entries of the same statistic are summed, so a list edited to hold one twice counts both.
    /// </summary>
    public float GetValue(PlaneStatistic statistic)
    {
        float value = 0f;
        foreach (Stat stat in stats)
        {
            if (stat.Statistic == statistic)
            {
                value += stat.Value;
            }
        }
        return value;
    }

    /// <summary>
    /// Sum of the bonuses of the metric's statistics. Every plane shares the same base settings, so
    /// comparing these sums compares the planes.
    /// </summary>
    public float GetMetricValue(PlaneStatisticMetric metric)
    {
        float value = 0f;
        foreach (PlaneStatistic statistic in metricStatistics[metric])
        {
            value += GetValue(statistic);
        }
        return value;
    }

    /// <summary>
    /// The metric value placed in the range found by Initialize: 0 for the lowest plane or skin, 1
    /// for the highest. Before Initialize, or when all are equal, this is 0.
    /// </summary>
    public float GetMetricFactor(PlaneStatisticMetric metric)
    {
        float min;
        float max;
        if (!metricMinValues.TryGetValue(metric, out min) || !metricMaxValues.TryGetValue(metric, out max))
        {
            return 0f;
        }
        return Mathf.InverseLerp(min, max, GetMetricValue(metric));
    }
}

/*
 * Shows one plane statistic as a bar and a percentage. The bar's full width is read on the first
 * call. Each skin then sets the bar to that width times the metric factor.
 */
using UnityEngine;


public class PlaneMetricWidget : MonoBehaviour
{
	[SerializeField]
	private PlaneStatisticMetric metric;

	[SerializeField]
	private LocalizedTextProUI titleText;

	[SerializeField]
	private RectTransform bar;

	[SerializeField]
	private TMPro.TextMeshProUGUI valueText;


	private bool isInitialized;

	private float cachedFullWidth;


	public void SetPlaneSkin(PlaneSkin skin)
	{
		if (!this.isInitialized)
		{
			this.isInitialized = true;

			this.cachedFullWidth = this.bar.rect.width;
		}


		var metricValue = skin.CumulativeStats.GetMetricFactor(this.metric);

		this.bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.cachedFullWidth * metricValue);

		// Example: a factor of 0.75 on a 200-wide bar gives a width of 150 and the text 75.
		var metricText = Mathf.RoundToInt(metricValue * 100f);
		TextMeshProHelper.SetLocalizedText(this.valueText, $"{metricText}");
	}


	private void Awake()
	{
		// The title keyword is plane-metric- followed by the lowercased metric name.
		this.titleText.LocalizedText.Keyword = $"plane-metric-" + this.metric.ToString().ToLower();
	}
}

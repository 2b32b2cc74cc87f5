/// <summary>
/// Container that draws a list of CompetitiveCareerHistory entries, one
/// CompetitiveCareerHistoryWidgetItem each.
/// </summary>
public class CompetitiveCareerHistoryWidget : VeryGenericContainer.Container<CompetitiveCareerHistoryWidgetItem, CompetitiveCareerHistory>
{
}

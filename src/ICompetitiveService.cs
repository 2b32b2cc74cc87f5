/*
 * Competitive-mode server contract. Server time and opponent lookup report a success bool to their
 * callbacks, while SubmitRun takes no callback at all.
 */
using System;
using Newtonsoft.Json;
using DeltaDNA;


public interface ICompetitiveService
{
  void RequestServerTime(Action<bool, DateTime> onDone);

  void FindOpponent(Action<bool, CompetitiveRunData> onDone);

  void SubmitRun(CompetitiveRunData runData);

  void GetRank(Action<CompetitiveRank> onDone);
}

/*
 * Contract to initialize support and to open its inbox, FAQ and request-creation views.
 */
using UnityEngine;

using DeltaDNA;

public interface ISupportService
{
  void Initialize();
  void ShowInbox();
  void ShowFAQ();
  void ShowRequestCreation();
}

/*
 * A client session shown in one account tab: its slot, its component, and what the tabs ask of it.
 */
using UnityEngine;

public interface IAccountTabClient
{
	int AccountSlot { get; }

	MonoBehaviour AccountBehaviour { get; }

	void SetAccountFocus(bool focused);

	void CloseAccountSession();
}

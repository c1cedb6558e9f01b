/*
 * Keeps a list of MsgMediator objects and hands each message to all of them, in the order they
 * registered.
 */
using System;
using System.Collections.Generic;

// Sends UI messages to every registered mediator.
public static class MsgFacade
{
	public enum MsgType {
		ShowPauseDlg, ShowRatingDlg, ShowRaceOverDlg, RestartGame, BackToGarage, ShowMaintainDlg,
		PaySuccess, PayFailed, ShowUpgradeCar, ShowShopDlg, UpdateNums, ShowInnerShop,
		ShowBuyCarTip, GetFreeRepairSuccess, ShowRankDlg, ShowCarSaleDlg, OnBack
	}

	static readonly List<MsgMediator> mediators = new List<MsgMediator> ();

	public static void registorMediator (MsgMediator mediator)
	{
		// Registering the same mediator twice delivers each message to it twice; removeMediator
		// takes out one entry.
		mediators.Add (mediator);
	}

	public static void removeMediator (MsgMediator mediator)
	{
		mediators.Remove (mediator);
	}

	public static void sendMsg (MsgType type, object body, Action action)
	{
		// A copy: handlers may remove themselves.
		foreach (MsgMediator m in mediators.ToArray ()) {
			m.handleMsg (type, body, action);
		}
	}
}

/*
 * Receiver of MsgFacade messages, each with an optional body and callback.
 */
using System;

public interface MsgMediator
{
	void handleMsg (MsgFacade.MsgType msgId, object body, Action action);
}

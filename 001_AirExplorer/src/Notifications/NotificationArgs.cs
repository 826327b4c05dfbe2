/*
 * Event data holding a name, a tag and a payload; only the payload has a setter, so a handler can
 * replace it for later readers of the same object.
 */
namespace Notifications
{
using System;

internal class NotificationArgs : EventArgs
{
	private string name;

	private object payload;

	private object tag;

	public string GetName()
	{
		return name;
	}

	public object GetPayload()
	{
		return payload;
	}

	public void SetPayload(object value)
	{
		payload = value;
	}

	public object GetTag()
	{
		return tag;
	}

	public NotificationArgs(string name, object tag, object payload)
	{
		this.name = name;
		this.tag = tag;
		this.payload = payload;
	}
}
}

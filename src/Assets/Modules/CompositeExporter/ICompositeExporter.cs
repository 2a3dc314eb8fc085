/*
 * Contract for uploading composite source and receiving its URL asynchronously.
 */
using System;

public interface ICompositeExporter
{
	void Export(string compositeSource, Action<string> onCompositeUrlReceived);
}

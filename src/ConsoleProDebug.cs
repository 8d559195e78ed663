using UnityEngine;

////////////////////////////////////////////////////////////////////////////////
// This script provides a C# interface to the Console Pro API
////////////////////////////////////////////////////////////////////////////////

public static class ConsoleProDebug
{

	////////////////////////////////////////////////////////////////////////////////
	// Clear the console
	public static void Clear()
	{
	}

	////////////////////////////////////////////////////////////////////////////////
	// Log a message and assign to a particular filter
	public static void LogToFilter(string inLog, string inFilterName)
	{
		// Appends a Console Pro command line to the message. The filter name is placed inside the
		// JSON text unescaped, so it should not contain quotes.
		Debug.Log(inLog + "\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}");
	}

	////////////////////////////////////////////////////////////////////////////////
	// Log a message to watch
	public static void Watch(string inName, string inValue)
	{
		// Logs "name : value" and then a Watch command keyed by name, so repeated calls with the
		// same name update one watch entry.
		Debug.Log(inName + " : " + inValue + "\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}");
	}


	////////////////////////////////////////////////////////////////////////////////
	// Perform a search
	public static void Search(string inText)
	{
		// The search text is inserted inside the JSON text unescaped.
		Debug.Log("\nCPAPI:{\"cmd\":\"Search\" \"text\":\"" + inText + "\"}");
	}

}

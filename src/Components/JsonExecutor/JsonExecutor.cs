/*
 * Declares an empty JsonExecuter class, a JsonCallFunction holder pairing a reflected method with
 * its arguments and an optional callback, and that callback's delegate type taking a JSON string.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace ZalbeLio.Components.JsonExecutor
{
  public class JsonExecuter
  {
    public JsonExecuter()
    {
    } // Method: JsonExecuter
  } // Class: JsonExecuter

  class JsonCallFunction
  {
    public MethodInfo Function;
    public bool HasCallBackDelegate;
    public BrowserCallBackDelegate CallBackDelegate;
    public object[] Parameters;
  } // Class: JsonCallFunction

  public delegate void BrowserCallBackDelegate(string json);
} // NameSpace: ZalbeLio.Components.JsonExecutor

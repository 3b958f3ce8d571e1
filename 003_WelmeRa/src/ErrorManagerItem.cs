/*
 * Pairs an error code with its text; both are set once by the constructor and exposed only through
 * read-only properties.
 */
namespace WelmeRa {
  public class ErrorManagerItem {
    int _code = -1;
    string _text = string.Empty;

    public ErrorManagerItem (int code, string text) {
      _code = code;
      _text = text;
    }

    public int Code {
      get { return _code; }
    }

    public string Text {
      get { return _text; }
    }
  }
}

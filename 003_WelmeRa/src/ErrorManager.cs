/*
 * Gathers errors as code and text pairs in the order they are set; Items returns the live list
 * itself, so callers see later additions.
 */
using System.Collections.Generic;

namespace WelmeRa {
  public class ErrorManager {
    List<ErrorManagerItem> _items = new List<ErrorManagerItem>();

    public List<ErrorManagerItem> Items {
      get { return _items; }
    }

    public void SetError (int code, string text) {
      _items.Add(new ErrorManagerItem(code, text));
    }
  }
}

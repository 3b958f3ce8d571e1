using System;

namespace WelmeRa {
  // Names the rights a host object's class needs: Read to read a property, Change to set one.
  // CheckAccessRightsEvent gets the attribute and the right's name, and answers true or false.
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class ObjectAccessRights : Attribute {
    public ObjectAccessRights (string read, string change) {
      Read = read;
      Change = change;
    }

    /// <summary>
    /// Both names are set by the constructor; the private setters keep them fixed once the
    /// attribute is applied.
    /// </summary>
    public string Read { get; private set; }
    public string Change { get; private set; }
  }
}

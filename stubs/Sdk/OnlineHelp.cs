// Stand-in for the IDE SDK's online help attribute (PELTELOR.ElreVia.Core.OnlineHelp); no behaviour.
using System;

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AssociatedOnlineHelpTopicAttribute : Attribute
  {
    public AssociatedOnlineHelpTopicAttribute(string topic) { Topic = topic; }
    public string Topic { get; }
  }
}

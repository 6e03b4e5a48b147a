// Stand-in for the HandyControl WPF library, which no registry serves here: only the members that
// VelleRex calls, written from its callers.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

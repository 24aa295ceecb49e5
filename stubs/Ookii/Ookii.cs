// Stand-in for the Ookii.Dialogs package: nothing of it is used, the namespace only has to exist for UI.cs's using.
namespace Ookii.Dialogs
{
    internal static class Placeholder { }
}

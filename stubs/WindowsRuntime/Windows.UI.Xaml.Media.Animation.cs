// Stands in for the Windows Runtime: Windows.UI.Xaml.Media.Animation (nothing is animated).
using System.Collections.ObjectModel;

namespace Windows.UI.Xaml.Media.Animation
{
    public class Transition : DependencyObject
    {
    }

    public sealed class NavigationThemeTransition : Transition
    {
    }

    public sealed class TransitionCollection : Collection<Transition>
    {
    }
}

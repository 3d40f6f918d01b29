// The namespace of the app's localized resources, which MainPage imports; it holds nothing yet.
namespace WordClock.Localization
{
}

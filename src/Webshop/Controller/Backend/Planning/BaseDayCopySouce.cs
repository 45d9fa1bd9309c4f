/*
 * Common base for copy sources; each one exposes the date its copied content starts on.
 */
namespace MainApp.Webshop.Controller.Backend.Planning
{
    public abstract class BaseDayCopySouce
    {
        public abstract DateOnly StartDate { get; }
    }
}

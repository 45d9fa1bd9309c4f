using ACL.UI.React;
using BC.Location;
using BC.Webshop;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Planning {

    // The part of the planning controller that the orchestrator renders: the month calendar with the open day form beside it.
    public abstract partial class PlanningController<T> {

        /// <summary>
        /// The open day form sits beside the calendar. Only a day copy reaches the form, and an
        /// active week copy is passed as null.
        /// </summary>
        public VNode Render()
        {
            var dayCopySource = ActiveCopySource as BaseDayCopySouce;
            return Row(
                Col(OptionalRender(), RenderUtilization(), RenderMonth()),
                ActiveDayForm?.Render(() => ActiveDayForm = default, dayCopySource, copySource => ActiveCopySource = copySource));
        }

        /// <summary>From the start of the first slot of the day to the end of its last, of any kind of slot.</summary>
        protected static (TimeOnly start, TimeOnly end)? GetSlotOpeningTimes(DayEntry? day) => GetSlotOpeningTimes<Slot>(day);
    }
}

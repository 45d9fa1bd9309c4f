/*
 * Hosts the planning screen and switches between tandem, event, course and tunnel planning
 * controllers. One controller of each kind is created up front and kept, and a single Type field
 * chooses which one renders. RenderHeader builds the list of types enabled for the application. If
 * Type is not in that list, it resets Type to the first enabled type. Type is corrected only
 * there, so Render and RenderFooter rely on RenderHeader having run first.
 */
using MainApp.Webshop.Controller.Backend.Orchestrator;
using MainApp.Webshop.Controller.Backend.Planning.Course;
using MainApp.Webshop.Controller.Backend.Planning.Tandem;
using MainApp.Webshop.Controller.Backend.Planning.Tunnel;
using BC.Webshop;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.NUI;
using ACL.UI.Manager;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Planning
{
    public class PlanningOrchestrator
    {
        enum PlanningType
        {
            Tandem,
            Event,
            Course,
            Tunnel,
        }

        /// <summary>
        /// Kept for the orchestrator's lifetime, so each controller keeps its own month and
        /// selection when the user switches away and back.
        /// </summary>
        readonly TandemController TandemPlanning = new();
        readonly CourseController CoursePlanning = new();
        readonly SpecialEventController SpecialEventPlanning = new();
        readonly TunnelController TunnelPlanning = new();

        PlanningType Type = PlanningType.Tandem;

        public VNode RenderHeader()
        {
            var planningTypes = Enumerable.Empty<PlanningType>();
            if (Application.Instance.IsTandemCustomer)
                planningTypes = planningTypes.Append(PlanningType.Tandem);
            if (Application.Instance.IsEventCustomer)
                planningTypes = planningTypes.Append(PlanningType.Event);
            if (Application.Instance.IsCourseCustomer)
                planningTypes = planningTypes.Append(PlanningType.Course);
            if (Application.Instance.IsTunnelCustomer)
                planningTypes = planningTypes.Append(PlanningType.Tunnel);

            // With no type enabled, Type stays unchanged and Render still dispatches on it.
            if (planningTypes.Any() && !planningTypes.Contains(Type))
                Type = planningTypes.First();

            VNode? renderPlanning = Type switch
            {
                PlanningType.Tandem => TandemPlanning.RenderHeader(),
                PlanningType.Course => CoursePlanning.RenderHeader(),
                PlanningType.Event => SpecialEventPlanning.RenderHeader(),
                PlanningType.Tunnel => TunnelPlanning.RenderHeader(),
                _ => null
            };

            VNode Render(PlanningType t, int index, int count)
            {
                // One-letter labels shown on the switch buttons; an unmatched type yields no
                // button.
                var show = t switch
                {
                    PlanningType.Tandem => "T",
                    PlanningType.Event => "E",
                    PlanningType.Course => "C",
                    PlanningType.Tunnel => "W",
                    _ => null
                };

                if (show == null)
                    return null;

                // The first button gets left-edge styling and the last gets right-edge styling;
                // any middle buttons get neither.
                var style = index == 0 ? OrderStyles.Left : index == count - 1 ? OrderStyles.Right : null;
                // Clicking sets Type, and the next render shows that controller's header and body.
                return Div(OrderStyles.IconButton & style & (Type == t).Maybe(MarkerStyles.Selected), () => Type = t, Text(show, Styles.FontBold));
            }

            var count = planningTypes.Count();
            VNode Map(PlanningType planningType, int index) => Render(planningType, index, count);

            // The switch buttons are shown only when more than one type is enabled.
            return Row(Styles.ItemsCenter & Styles.ML2,
                count <= 1 ? null : Fragment(planningTypes.Select(Map)),
                renderPlanning);
        }

        public VNode RenderFooter()
        {
            // Only tandem and event planning have a footer legend; course and tunnel return null.
            return Type switch
            {
                PlanningType.Tandem => TandemPlanning.RenderLegend(),
                PlanningType.Event => RenderHelper.RenderTimeScopeLegend(),
                _ => null
            };
        }

        public VNode Render()
        {
            return Type switch
            {
                PlanningType.Tandem => TandemPlanning.Render(),
                PlanningType.Event => SpecialEventPlanning.Render(),
                PlanningType.Course => CoursePlanning.Render(),
                PlanningType.Tunnel => TunnelPlanning.Render(),
                _ => null
            };
        }
    }
}

/*
 * Holds the course type picked for a course and shows a dropdown of the configured types. The
 * value starts from the course's own type, or else a configured default. An error is reported
 * while no type is chosen.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.Config;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Planning.Course;
using Components = ACL.MUI.Components;

public class CourseTypeForm : Form
{
	public readonly EditField<CourseTypeDefinition?> Type;
	private readonly FormStateChecker CourseTypeChecker;

	public CourseTypeForm(Func<CourseTypeDefinition?> type) : base(false)
	{
		// The course's own type wins; the configured default applies only when that is null.
		Type = new EditField<CourseTypeDefinition?>(() => type() ?? GetInitialCourseTypeDefinition());
		CourseTypeChecker = new FormStateChecker(GetCourseTypeErroneousState);
	}

	private static CourseTypeDefinition? GetInitialCourseTypeDefinition()
	{
		var courseTypes = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.CourseTypeDefinitions;

		// Zero types give null, and a single type is preselected. More than one type, or no
		// configured list, leaves the choice to the user.
		return courseTypes is { Length: <= 1 } ? courseTypes.FirstOrDefault() : null;
	}

	/// <summary>
	/// Feeds the checker created in the constructor, so the form stays erroneous until a type is
	/// picked.
	/// </summary>
	private ErroneousState GetCourseTypeErroneousState() => Type.Value is not null ? ErroneousState.False : new ErroneousState(true, InternationalString.T("Course type needs a value", "Kurstyp muss ausgewählt werden"));

	public VNode Render()
	{
		// Without a configured list, the dropdown gets an empty one.
		var courseTypes = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.CourseTypeDefinitions ?? new RecordMemberArray<CourseTypeDefinition>([]);

		return Components.DropdownPickerComponent<CourseTypeDefinition?>.Use(Type.Value == null ? BC.Tr.CourseType : Type.Value.FullName,
																															 courseTypes,
																															 d => Text(d.FullName),
																															 d => Type.Value = d);
	}

}

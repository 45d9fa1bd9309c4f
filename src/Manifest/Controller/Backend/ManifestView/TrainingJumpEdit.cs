/*
 * Base for training-jump edit windows that render editable lists of instructor and student person
 * fields and keep each list within a person-count range. RenderList draws a heading that shows the
 * allowed range. It then draws one row per field, with an optional remove button and, for
 * students, a weight warning, followed by an add button while the list is below its maximum. New
 * fields come from GetNewField, which builds instances of the field type through its single public
 * constructor and caches a factory per type. AdaptPersonSelection uses the same factory to prune
 * and pad a list to its range. RenderList passes each row the protected permit checker for the
 * list type; those fields are not assigned here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Permit;
using ACL;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;

using static ACL.MUI.DOM;
using ACL.UI.React;


namespace MainApp.Manifest.Controller.Backend.ManifestView;

internal abstract class TrainingJumpEdit : JumpEditWindow
{
    protected EditWindowWithPersons.IPermitChecker StudentPermitChecker;
    protected EditWindowWithPersons.IPermitChecker InstructorPermitChecker;

    protected TrainingJumpEdit(DateOnly date, JumperWrapper jumperWrapper) : base(date, jumperWrapper)
    {
    }

    /// <summary>
    /// Renders one person field in a row. A null removeField omits the remove button, which is how
    /// RenderList hides it once the list is at its minimum.
    /// </summary>
    private VNode RenderJumper(
        string label, 
        PersonSelectionForm field, 
        PermitType permitType,
        Action removeField, 
        EditWindowWithPersons.IPermitChecker permitChecker, 
        Func<PermitProjection.PermitEntry, VNode> permitLine)
    {
        return Row(
            RenderPersonField(field, label, permitType, permitChecker, permitLine),
            removeField == null ? null : Button(T.Remove, ButtonType.Cancel, removeField)
        );
    }

    /// <summary>
    /// Examples: (2, 2) gives "2" and (1, 3) gives "1-3".
    /// </summary>
    protected static string RangeText(int min, int max)
    {
        if (min == max)
            return min.ToString();
        return $"{min}-{max}";
    }

    protected VNode RenderList<T>(
        ListType type,
        string labelSingular,
        string labelPlural,
        int? min,
        int? max,
        PermitType permitType,
        FormList<T> persons,
        Func<PermitProjection.PermitEntry, VNode> permitLine = null) where T : PersonSelectionForm
    {
        // Removing is offered only while the list is above a given minimum, and adding only while
        // it is below a given maximum, so a null bound hides that button. For example, min 1 and
        // max 3 with 2 fields allow both.
        bool canRemove = (min.HasValue && min.Value < persons.Count);
        bool canAdd = (max.HasValue && max.Value > persons.Count);

        EditWindowWithPersons.IPermitChecker permitChecker;
        switch (type)
        {
            case ListType.Instructor:
                permitChecker = InstructorPermitChecker;
                break;
            case ListType.Student:
                permitChecker = StudentPermitChecker;
                break;
            default:
                permitChecker = null;
                break;
        }

        // Null bounds show as 0 in the heading, so min null and max 2 reads "(0-2)". The warning
        // appears only on student rows whose weight at Date exceeds the configured AFF limit; a
        // missing person or weight makes the lifted comparison false.
        return Div(ManifestStyles.DivWithMarginTop,
            H4($"{labelPlural} ({RangeText(min.GetValueOrDefault(), max.GetValueOrDefault())})", ManifestStyles.TextWithMargin),
            Fragment(from f in persons select Row(
                BasicStyles.AlignItemsBaseline,
                RenderJumper(labelSingular, f, permitType, canRemove ? () => persons.Remove(f) : null, permitChecker, permitLine),
                type == ListType.Student
                    && Projection<PersonProjection>.Instance[f.PersonID.Value]?.GetWeightAt(Date)?.Weight
                        > Projection<ConfigProjection>.Instance.ManifestConfig.JumpEdit.AffJump.WeightLimit
                    ? AttentionText(Tr.AffWeightLimit)
                    : null
            )),
            canAdd ? Button(ACL.MUI.T.Add, ButtonType.Add, () => persons.Add(GetNewField<T>())) : null
        );
    }

    /// <summary>
    /// Per-type factories, filled lazily by GetNewField; additions happen under a lock on this
    /// dictionary.
    /// </summary>
    private static readonly Dictionary<Type, Func<object>> FieldConstructors = new Dictionary<Type, Func<object>>();

    /// <summary>
    /// Requires exactly one public constructor and throws ArgumentException otherwise. Each
    /// argument is made with Activator.CreateInstance on its parameter type. The argument array is
    /// built once and captured, so every later field of that type receives the same argument
    /// instances.
    /// </summary>
    private static T GetNewField<T>()
    {
        Type t = typeof(T);
        if (!FieldConstructors.ContainsKey(t))
        {
            lock (FieldConstructors)
            {
                // Checked again under the lock so that two threads that both missed the first
                // check do not add the same key twice, which would throw.
                if (!FieldConstructors.ContainsKey(t))
                {
                    ConstructorInfo[] constructors = t.GetConstructors();
                    if (constructors.Length != 1)
                    {
                        throw new ArgumentException("type " + t.FullName + " has more than 1 constructor, cannot be used for a person field list");
                    }
                    ConstructorInfo constructor = constructors[0];
                    object[] parameters = constructor.GetParameters().Select(p => Activator.CreateInstance(p.ParameterType)).ToArray();
                    FieldConstructors.Add(
                        t, () => constructor.Invoke(parameters)
                    );
                }
            }
        }

        return (T)FieldConstructors[t].Invoke();
    }



    /// <summary>
    /// Chooses which permit checker RenderList passes to the rows, and Student also turns on the
    /// weight warning.
    /// </summary>
    protected enum ListType
    {
        Instructor,
        Student
    }

    /// <summary>
    /// Removes fields with no person chosen or that PersonSelector matches, drops fields from the
    /// end down to MaxPerson, then appends new fields up to MinPerson and calls onAdd on each.
    /// Example: 4 fields with one empty, Min 3, Max 2: 3 remain, are trimmed to 2, then padded back
    /// to 3.
    /// </summary>
    protected static void AdaptPersonSelection<T>(FormList<T> fields, int MinPerson, int MaxPerson, Func<AggregateID<BC.Person.Person>, bool> PersonSelector = null, Action<T> onAdd = null) where T : PersonSelectionForm
    {
        // clear all unused fields
        foreach (T field in fields.Where(f => f.PersonID.Value == default(AggregateID<BC.Person.Person>) || PersonSelector?.Invoke(f.PersonID.Value) == true).ToArray())
        {
            // The loop iterates a ToArray snapshot, so removing here does not change the sequence
            // being enumerated.
            fields.Remove(field);
        }

        while (fields.Count > MaxPerson)
        {
            fields.Remove(fields.Last());
        }

        while (fields.Count < MinPerson)
        {
            T newField = GetNewField<T>();
            fields.Add(newField);
            onAdd?.Invoke(newField);
        }
    }
}

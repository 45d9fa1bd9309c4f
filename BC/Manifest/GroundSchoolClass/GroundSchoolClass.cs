using ACL.ES;
using BC.Manifest.Config;
using BC.Manifest.GroundSchoolClass.Command;
using BC.Manifest.GroundSchoolClass.Event;

namespace BC.Manifest.GroundSchoolClass
{
	/// <summary>Who teaches a ground school class, which course it belongs to and who takes part.</summary>
	public record GroundSchoolClassInfo(CourseTypeDefinition? CourseType, AggregateID<BC.Person.Person> Instructor, AggregateID<BC.Person.Person>[] Students);

	/// <summary>A ground school class of one day: opened, given an instructor and students, finished (the students attended it) or removed.</summary>
	public class GroundSchoolClass : Aggregate
	{
		bool Exists;
		bool IsFinished;
		bool IsRemoved;
		GroundSchoolClassInfo? Info;

		IEnumerable<IAggregateMessage> Handle(OpenGroundSchoolClass c)
		{
			Check(!Exists, Tr.GroundSchoolClassExists);
			Check(c.Date != default, Tr.GroundSchoolClassNeedsDate);
			yield return new GroundSchoolClassOpened(c.ID, c.Date);
		}

		IEnumerable<IAggregateMessage> Handle(SetGroundSchoolClassInfo c)
		{
			CheckOpen();
			Check(c.Info is not null, Tr.GroundSchoolClassUnknown);
			var students = c.Info.Students ?? [];
			Check(students.All(s => s != default), Tr.GroundSchoolClassSelectEveryStudent);
			Check(students.Distinct().Count() == students.Length, Tr.GroundSchoolClassStudentTwice);
			Check(c.Info.Instructor == default || !students.Contains(c.Info.Instructor), Tr.GroundSchoolClassInstructorIsStudent);
			yield return new GroundSchoolClassInfoSet(c.ID, c.Info with { Students = students });
		}

		IEnumerable<IAggregateMessage> Handle(FinishGroundSchoolClass c)
		{
			CheckOpen();
			Check(Info is { Instructor: var instructor } && instructor != default, Tr.GroundSchoolClassNeedsInstructor);
			Check(Info.Students.Length > 0, Tr.GroundSchoolClassNeedsStudents);
			foreach (var student in Info.Students)
				yield return new GroundSchoolClassAttended(c.ID, student, Info.CourseType);
			yield return new GroundSchoolClassFinished(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveGroundSchoolClass c)
		{
			CheckOpen();
			yield return new GroundSchoolClassRemoved(c.ID, c.Reason);
		}

		void CheckOpen()
		{
			Check(Exists && !IsRemoved, Tr.GroundSchoolClassUnknown);
			Check(!IsFinished, Tr.GroundSchoolClassFinishedAlready);
		}

		void On(GroundSchoolClassOpened e) => Exists = true;
		void On(GroundSchoolClassInfoSet e) => Info = e.Info;
		void On(GroundSchoolClassFinished e) => IsFinished = true;
		void On(GroundSchoolClassRemoved e) => IsRemoved = true;
	}

	/// <summary>A class as the ground school screen shows it; <see cref="CreatedOrFinished"/> is when it was opened, or finished once it is.</summary>
	public record GroundSchoolClassEntry(
		AggregateID<GroundSchoolClass> GroundSchoolClassID,
		DateOnly Date,
		GroundSchoolClassInfo Info,
		DateTimeOffset CreatedOrFinished,
		bool IsFinished = false);

	public class GroundSchoolClassProjection : EntryProjection<GroundSchoolClassProjection, GroundSchoolClass, GroundSchoolClassEntry>
	{
		/// <summary>The classes of <paramref name="day"/> and the ones of earlier days that are not finished yet, in the order they were opened.</summary>
		public IEnumerable<GroundSchoolClassEntry> GetClassesForDay(DateOnly day) =>
			Entries.Values.Where(e => e.Date == day || e.Date < day && !e.IsFinished);

		void On(GroundSchoolClassOpened e) => Entries[e.ID] = new(e.ID, e.Date, new(null, default, []), e.Timestamp);
		void On(GroundSchoolClassInfoSet e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(GroundSchoolClassFinished e) => Update(e.ID, entry => entry with { IsFinished = true, CreatedOrFinished = e.Timestamp });
		void On(GroundSchoolClassRemoved e) => Entries.Remove(e.ID);

		/// <summary>The merged person's classes, as student or instructor, become those of the person he was merged into.</summary>
		void On(BC.Person.Event.PersonMerged e)
		{
			AggregateID<BC.Person.Person> P(AggregateID<BC.Person.Person> p) => p == e.MergedPersonID ? e.ID : p;
			foreach (var c in Entries.Values.ToArray())
				Update(c.GroundSchoolClassID, entry => entry with { Info = entry.Info with { Instructor = P(entry.Info.Instructor), Students = entry.Info.Students.Select(P).Distinct().ToArray() } });
		}
	}
}

namespace BC.Manifest.GroundSchoolClass.Command
{
	public record OpenGroundSchoolClass(AggregateID<GroundSchoolClass> ID, DateOnly Date) : AggregateCommand<GroundSchoolClass>(ID);
	public record SetGroundSchoolClassInfo(AggregateID<GroundSchoolClass> ID, GroundSchoolClassInfo Info) : AggregateCommand<GroundSchoolClass>(ID);
	public record FinishGroundSchoolClass(AggregateID<GroundSchoolClass> ID) : AggregateCommand<GroundSchoolClass>(ID);
	public record RemoveGroundSchoolClass(AggregateID<GroundSchoolClass> ID, string Reason) : AggregateCommand<GroundSchoolClass>(ID);
}

namespace BC.Manifest.GroundSchoolClass.Event
{
	public record GroundSchoolClassOpened(AggregateID<GroundSchoolClass> ID, DateOnly Date) : AggregateEvent<GroundSchoolClass>(ID);
	public record GroundSchoolClassInfoSet(AggregateID<GroundSchoolClass> ID, GroundSchoolClassInfo Info) : AggregateEvent<GroundSchoolClass>(ID);
	/// <summary>One student took part in the finished class (the course it belongs to, if any).</summary>
	public record GroundSchoolClassAttended(AggregateID<GroundSchoolClass> ID, AggregateID<BC.Person.Person> Student, CourseTypeDefinition? CourseType) : AggregateEvent<GroundSchoolClass>(ID);
	public record GroundSchoolClassFinished(AggregateID<GroundSchoolClass> ID) : AggregateEvent<GroundSchoolClass>(ID);
	public record GroundSchoolClassRemoved(AggregateID<GroundSchoolClass> ID, string Reason) : AggregateEvent<GroundSchoolClass>(ID);
}

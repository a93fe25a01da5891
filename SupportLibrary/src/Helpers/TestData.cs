/*
 * Supplies fixed sample values for tests and a replaceable clock. Each expression-bodied property
 * on TestData and its holder classes builds a new object on every read, so a test that changes a
 * returned department, employee or absence code does not affect the next read. Employee records
 * take their department ids from the department holders. TimeProvider keeps one static clock that
 * callers read through Now. Setting a time swaps in a frozen fake, and the tick and day-offset
 * helpers compute from whichever clock is current and then freeze the result.
 */
using System;
using System.Collections.Generic;

namespace SupportLibrary.Helpers
{
    public static class TestData
    {
        public const int DefaultAmlSetupId = 1;
        public const string UserIdAdmin = "administrasjon";
        public const string UserIdHalnes = "o-nordby";
        public const int EmployeeIdHakon = 10;
        public const int DepartmentsWithPositionsCount = 4;
        public const int PositionsCount = 17;
        public const int ResignedPositionsCount = 9;
        /// <summary>
        /// A new holder is built on every read, but the values inside are the same each time.
        /// </summary>
        public static DepartmentTestData Departments => new();
        public static FirmTestData Firms => new();
        public static EmployeeTestData Employees => new();
        public static Schemes Schemes => new();
        public static AbsenceCodes AbsenceCodes => new();

        public static string FirstNameHalnes => "Ola Martin";
        public static string LastNameHalnes => "Nordby";
        /// <summary>
        /// Joins the last name, one space and then the first name.
        /// </summary>
        public static string FullNameHalnes => $"{LastNameHalnes} {FirstNameHalnes}";
    }
    public class DepartmentTestData
    {
        public Department Department82 => new() { Id = 82, Name = "Utvikling", PositionsCount = 10 };
        public Department Department75 => new() { Id = 75, Name = "Salg ", PositionsCount = 1 };
        /// <summary>
        /// Static, unlike its siblings, so employee records can read its id without creating a
        /// holder.
        /// </summary>
        public static Department Department61 => new() { Id = 61, Name = "Support", PositionsCount = 4 };
        public Department Department100 => new() { Id = 100, Name = "Chicago", PositionsCount = 8 };
    }
    public class Department
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string IdAlfa { get; set; }
        public int PositionsCount { get; set; }
    }
    public class FirmTestData
    {
        public Firm TestFirm => new() { Id = 0, Name = "Firma ikke angitt" };
    }
    public class Firm
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class EmployeeTestData
    {
        public Employee Employee10 => new() { Id = 10, FullName = "Berg Kjetil", ExternalId = 2001 };
        public Employee Employee1 => new() { Id = 1, FullName = "Dahl Arne", Positions = [new() { PositionId = 2, DepartmentId = DepartmentTestData.Department61.Id }] };
        public Employee Employee2 => new() { Id = 2, FullName = "Moe Geir", Positions = [new() { PositionId = 6, DepartmentId = DepartmentTestData.Department61.Id }] };
        public Employee Employee3 => new() { Id = 3, FullName = "Guardiola Pep", Positions = [new() { PositionId = 8, DepartmentId = TestData.Departments.Department82.Id }] };
        public Employee Employee5 => new() { Id = 5, FullName = "Lie Sissel", Positions = [new() { PositionId = 42, DepartmentId = TestData.Departments.Department82.Id }] };
        public Employee Employee6 => new() { Id = 6, FullName = TestData.FullNameHalnes, ExternalId = 46, Positions = [new() { PositionId = 46, DepartmentId = TestData.Departments.Department82.Id }] };
    }
    public class Employee
    {
        public int Id { get; set; }
        public long ExternalId { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Shortcut to the first entry; it throws ArgumentOutOfRangeException if Positions was set
        /// to an empty list.
        /// </summary>
        public Position Position => Positions[0];
        /// <summary>
        /// Defaults to one position with PositionId 2001 and DepartmentId 0, which records without
        /// their own Positions, such as Employee10, keep.
        /// </summary>
        public List<Position> Positions { get; set; } = [new() { PositionId = 2001 }];
    }
    public class Position
    {
        public long PositionId { get; set; }
        public int DepartmentId { get; set; }
    }
    public class Schemes
    {
        /// <summary>
        /// These numbers are settable, but each read of TestData.Schemes returns a fresh instance,
        /// so a change lasts only for that instance.
        /// </summary>
        public int SchemeNr900 { get; set; } = 900;
        public int SchemeNr901 { get; set; } = 901;
        public int SchemeNr100 { get; set; } = 100;
        public int SchemeNr902 { get; set; } = 902;
        public int SchemeNr507Natt { get; set; } = 507;
    }
    public class AbsenceCodes
    {
        public AbsenceCode AbsenceCodeVacation => new() { Id = 40, Name = "Ferie" };
        public AbsenceCode AbsenceCode50 => new() { Id = 50, Name = "Avspassering fleksitid " };
    }
    public class AbsenceCode
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public static class TimeProvider
    {
        /// <summary>
        /// Stays null until first read or set, and is shared by every caller in the process.
        /// </summary>
        private static ICurrentTimeProvider currentTimeProvider;
        public static ICurrentTimeProvider CurrentTime
        {
            // Falls back to the system clock on first read, so code that never sets a time gets
            // real time.
            get => currentTimeProvider ??= new CurrentTimeProvider();
            set => currentTimeProvider = value;
        }
        public static DateTime Now => CurrentTime.Now();
        public static void SetCurrentDateTime(DateTime newValue)
        {
            // Replaces the current clock with one frozen at newValue until it is set again.
            CurrentTime = new CurrentTimeProviderFake(newValue);
        }
        public static void TickTimeForwardXSeconds(double seconds)
        {
            // Freezes at the current clock plus seconds: a fake at 10:00:00 ticked by 30 becomes
            // 10:00:30, and from the system clock it freezes at real now plus 30 seconds.
            SetCurrentDateTime(CurrentTime.Now().AddSeconds(seconds));
        }
        public static void SetTimeToSecondsFromCurrentDate(double seconds)
        {
            // Counts from midnight of the current clock's date: 3600 gives 01:00 that day, and
            // 90000 gives 01:00 the next day.
            DateTime dateOnly = CurrentTime.Now();
            dateOnly = dateOnly.Date;
            SetCurrentDateTime(dateOnly.AddSeconds(seconds));
        }
        public interface ICurrentTimeProvider
        {
            DateTime Now();
            DateTime Today();
        }
        public class CurrentTimeProvider : ICurrentTimeProvider
        {
            public DateTime Now() => DateTime.Now;
            public DateTime Today() => DateTime.Today;
        }
        public class CurrentTimeProviderFake : ICurrentTimeProvider
        {
            /// <summary>
            /// Fixed at construction, so Now and Today never advance.
            /// </summary>
            private readonly DateTime _now;
            public CurrentTimeProviderFake(DateTime currentDateTime)
            {
                _now = currentDateTime;
            }
            public DateTime Now() => _now;
            /// <summary>
            /// Returns the date part only, so 14:25 on a day gives midnight of that day.
            /// </summary>
            public DateTime Today() => _now.Date;
        }
    }
}

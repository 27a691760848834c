/*
 * Sorts academic units with FAS ones first, then SEAS ones first within each group, and finally by
 * name compared without regard to case.
 */
using Porter.Data.Models;
using System.Collections;

namespace Porter.App.Models;

public class DepartmentComparer : IComparer<AcademicUnit>
{
    public int Compare(AcademicUnit? x, AcademicUnit? y)
    {
        if (x.IsFAS != y.IsFAS)
        {
            return x.IsFAS == true ? -1 : 1;
        }
        if(x.IsSEAS != y.IsSEAS)
        {
            return x.IsSEAS == true ? -1 : 1;
        }
        return new CaseInsensitiveComparer().Compare(x.AcademicUnitName, y.AcademicUnitName);
    }
}

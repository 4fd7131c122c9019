/*
 * Supplies a fixed minimum date, 1 January 1753, through the method _.
 */
using System;

namespace Enterprise.DB.Utils;

public static class GetMinDate
{
    public static DateTime _() => new DateTime(1753, 1, 1);
}

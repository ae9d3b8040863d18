// Stand-in for SimpleSQL (SQLite for Unity): the [PrimaryKey] attribute its table rows carry; the rows are stored by PeldaNor.DBManager.
using System;

namespace SimpleSQL
{
    [AttributeUsage(AttributeTargets.Property)]
    public partial class PrimaryKeyAttribute : Attribute
    {
    }
}

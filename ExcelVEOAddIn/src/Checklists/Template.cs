/*
 * Data holder for a template, identified by a Guid and a name.
 */
using System;

namespace ExcelVEOAddIn.Checklists
{
    class Template
    {
        public Guid Id;
        public String Name;
        public Template()
        {
        }
    }
}

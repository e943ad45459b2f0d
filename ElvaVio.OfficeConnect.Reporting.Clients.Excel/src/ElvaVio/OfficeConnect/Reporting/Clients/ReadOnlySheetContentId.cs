/*
 * Holds a fixed Guid as a sheet content id that can only be read. The constructor stores the
 * value, Get returns it, and IsReadOnly is always true. Remove and Set throw NotSupportedException
 * on every call, so anyone working with an Excel.ISheetContentId must check IsReadOnly before
 * trying to change or clear it.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    class ReadOnlySheetContentId : Excel.ISheetContentId
    {
        /// <summary>
        /// Assigned once in the constructor, and no member changes it afterward.
        /// </summary>
        private readonly Guid id;
        public bool IsReadOnly { get { return true; } }
        public ReadOnlySheetContentId(Guid id)
        {
            this.id = id;
        }
        public Guid Get()
        {
            return id;
        }
        public void Remove()
        {
            throw new NotSupportedException("Can't remove read-only sheet content Id.");
        }
        public void Set(Guid id)
        {
            throw new NotSupportedException("Can't set read-only sheet content Id.");
        }
    }
}

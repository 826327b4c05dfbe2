/*
 * Serializable holder for a list of ErrorDatabase records, created empty so callers can add to it
 * at once.
 */
using Renci.Common;
using System;
using System.Collections.Generic;

namespace AirExplorer.Roles
{
    #region Product

    [Serializable]
    internal class ProductAnnotationRole
    {
        public List<ErrorDatabase> interpreterDatabase;

        public ProductAnnotationRole()
        {
            this.interpreterDatabase = new List<ErrorDatabase>();
        }
    }

    #endregion
}

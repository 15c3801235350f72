/*
 * Validates view-model properties by their data-annotation attributes. After each property-change
 * notification it re-checks that property through Validator, keeps the messages per property, and
 * reports them through INotifyDataErrorInfo. ValidateProperty is the one path that updates the
 * error store and raises ErrorsChanged and a HasErrors change. The constructor can run it up front
 * for every attributed property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using BRAVEBEX.Definitions.General;

namespace GenericViews.GenericMVVM
{
    /// <summary>
    /// View model whose properties are checked against their validation attributes whenever they change;
    /// the errors are reported through <see cref="INotifyDataErrorInfo"/>.
    /// </summary>
    public abstract class ValidatableBindableBase<T> : QSINotifyPropertyChanged, INotifyDataErrorInfo
        where T : ValidatableBindableBase<T>
    {
        /// <summary>
        /// A key is present only while its property has errors, so HasErrors is simply a count
        /// check.
        /// </summary>
        readonly Dictionary<string, List<string>> _errors = new();

        /// <param name="validateOnCreation">Check all validated properties right away (e.g. a required field still empty).</param>
        protected ValidatableBindableBase(bool validateOnCreation)
        {
            if (validateOnCreation)
            {
                // Runs in the base constructor, so values that a derived constructor body sets
                // afterwards are not yet seen by this first check.
                foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetCustomAttributes<ValidationAttribute>(true).Any()))
                {
                    ValidateProperty(property.Name);
                }
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public bool HasErrors => _errors.Count > 0;

        public IEnumerable GetErrors(string? propertyName) =>
            propertyName is not null && _errors.TryGetValue(propertyName, out var errors) ? errors : Enumerable.Empty<string>();

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName is not null && propertyName != nameof(HasErrors))
            {
                ValidateProperty(propertyName);
            }
        }

        void ValidateProperty(string propertyName)
        {
            var property = GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property is null || !property.GetCustomAttributes<ValidationAttribute>(true).Any())
            {
                return;
            }
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, results);
            // Old messages are removed first. ErrorsChanged fires if the property had errors or
            // has them now, so a change from invalid to valid still notifies, while valid to valid
            // stays silent.
            bool hadErrors = _errors.Remove(propertyName);
            if (results.Count > 0)
            {
                // A result without a message is stored as an empty string.
                _errors[propertyName] = results.Select(r => r.ErrorMessage ?? "").ToList();
            }
            if (hadErrors || results.Count > 0)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                // HasErrors is announced whenever this property's errors change, even if the
                // overall HasErrors value stays the same.
                base.OnPropertyChanged(nameof(HasErrors));
            }
        }
    }
}

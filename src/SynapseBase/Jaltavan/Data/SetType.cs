namespace Jaltavan.Data {
    /// <summary>
    /// Identifies the way in which data have been partitioned.
    /// There are 3 basic classes of data in any problem.
    /// </summary>
    public enum SetType : byte { Training, Validation, Testing,
        // The other names the components use for the three sets, and for no set at all.
        // Free: the set a control system runs freely, between validation epochs.
        Train = Training, Learn = Training, TrainingSet = Training, Unit = Training, Free = Training,
        Valid = Validation, Validate = Validation, ValidationSet = Validation,
        Test = Testing, Item = Testing,
        None = 3, Unknown = None }
}

namespace ObveRio.Creator.InputConfiguration
{
    /// <summary>
    /// The state of one input action in the current frame, as handed to an input callback.
    /// </summary>
    public class InputData
    {
        //**************************************************
        // PROPERTIES
        //**************************************************

        public int ActionNameId { get; }

        public float Axis { get; }

        public bool ButtonDown { get; }

        public bool ButtonHold { get; }

        public bool ButtonUp { get; }

        public bool NegativeButtonDown { get; }

        public bool NegativeButtonHold { get; }

        /// <summary>
        /// Name of the controller type last used (Rewired.ControllerType name, e.g. "Keyboard", "Joystick").
        /// </summary>
        public string ControllerType { get; }

        /// <summary>
        /// Name of the physical element bound to the action (e.g. "D-Pad Up"); empty when unknown.
        /// </summary>
        public string ElementIdentifierName { get; }

        //**************************************************
        // CONSTRUCTORS
        //**************************************************

        public InputData(
            int actionNameId,
            float axis,
            bool buttonDown,
            bool buttonHold,
            bool buttonUp,
            bool negativeButtonDown,
            bool negativeButtonHold,
            string controllerType,
            string elementIdentifierName)
        {
            ActionNameId = actionNameId;
            Axis = axis;
            ButtonDown = buttonDown;
            ButtonHold = buttonHold;
            ButtonUp = buttonUp;
            NegativeButtonDown = negativeButtonDown;
            NegativeButtonHold = negativeButtonHold;
            ControllerType = controllerType;
            ElementIdentifierName = elementIdentifierName;
        }
    }
}

namespace PeldaNor
{
    /// <summary>
    /// What the first registration step collected, handed on to the terms and success steps.
    /// </summary>
    public class RegistrationInputFields
    {
        public long Birthday;
        public string Login;
        public Country Country;
        public string Password;
    }

    public delegate void RegistrationStep1(RegistrationInputFields input, Terms terms);

    public delegate void TermCallback(int id, bool value);
}

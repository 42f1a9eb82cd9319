// The look a head or body is made for; nuetral ones go with any other.
public enum eGender
{
    nuetral,
    male,
    female,
}

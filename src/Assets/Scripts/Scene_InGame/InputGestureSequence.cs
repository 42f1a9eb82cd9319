// A touch sequence that UIGlobal watches for to open the debug menu.
public class InputGestureSequence
{
}

/*
 * Attribute that gives a stage behaviour class a display title, such as "Fires".
 */
using System;

public class GenericStageBehaviour : Attribute
{
    public string Title;

    public GenericStageBehaviour(string title)
    {
        Title = title;
    }
}

// Replacement for the ZergRush reactive library: the order in which the listeners of one stream or
// cell are called. Lower values are called first; listeners of equal priority run in the order they
// subscribed. The client's names P0, NotEmpty and IGNORE sort with ASAP and Medium.
public enum Priority
{
    ASAP = 0,
    P0 = ASAP,
    Max = 1,
    Highest = 2,
    High = 3,
    Medium = 4,
    Normal = Medium,
    NotEmpty = Medium,
    IGNORE = Medium,
    Low = 5,
    Lowest = 6,
    Post = 7,
}

/// <summary>
/// Declares generic delegate types that take one or two parameters by ref, which the built-in Func
/// and Action delegates cannot express.
/// </summary>
internal delegate TResult EightArgFunc<T1, T2, T3, T4, T5, T6, T7, T8, TResult>
    (T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5, ref T7 p6, T8 p7);
internal delegate TResult TenArgFunc<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>
        (T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, ref T6 p5, ref T7 p6, T8 p7, T9 p8, T10 p9);
internal delegate TResult SevenArgFunc<T1, T2, T3, T4, T5, T6, T7, TResult>
    (T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, ref T6 p5, ref T7 p6);
internal delegate TResult SixArgFunc<T1, T2, T3, T4, T5, T6, TResult>
    (T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, ref T6 p5);

/// <summary>
/// Returns nothing; only its sixth parameter is passed by ref.
/// </summary>
internal delegate void EightArgAction<T1, T2, T3, T4, T5, T6, T7, T8>
    (T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, ref T6 p5, T7 p6, T8 p7);

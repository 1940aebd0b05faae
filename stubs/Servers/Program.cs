public static class ServersMain { public static void Main() {} }

/*
 * Declares a typed settings store. Each SaveSetting overload takes a name and a value of one type,
 * and each LoadSetting takes a name and a default of one type and returns that type. The type of
 * the default picks the overload, so LoadSetting(name, 0) calls the int one and LoadSetting(name,
 * 0.0) calls the double one. The generic pair covers any type without an overload of its own.
 */
using System;

namespace it.dratefen.calibrator.IOC {
    public interface ISSettings {
        void SaveSetting(string name, double value);
        void SaveSetting(string name, bool value);
        void SaveSetting(string name, Guid value);
        void SaveSetting(string name, DateTime value);
        void SaveSetting(string name, float value);
        void SaveSetting(string name, int value);
        void SaveSetting(string name, string value);
        void SaveSetting(string name, long value);
        void SaveSetting(string name, decimal value);
        void SaveSetting<T>(string name, T value);
        bool LoadSetting(string name, bool def);
        double LoadSetting(string name, double def);
        Guid LoadSetting(string name, Guid def);
        DateTime LoadSetting(string name, DateTime def);
        float LoadSetting(string name, float def);
        int LoadSetting(string name, int def);
        string LoadSetting(string name, string def);
        long LoadSetting(string name, long def);
        decimal LoadSetting(string name, decimal def);
        T LoadSetting<T>(string name, T def);
    }
}

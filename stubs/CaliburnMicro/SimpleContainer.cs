// Stand-in for Caliburn.Micro 3.x (not served here), written from this program's calls only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// 型の登録と解決を行う簡易コンテナ（Caliburn.Micro の代替）
    /// </summary>
    public class SimpleContainer
    {
        /// <summary>
        /// 登録内容（サービス型、キー、生成処理）
        /// </summary>
        private readonly List<Tuple<Type, string, Func<object>>> _entries = new List<Tuple<Type, string, Func<object>>>();

        /// <summary>
        /// 最初の要求で一度だけ生成し、以後は同じインスタンスを返す型を登録します。
        /// </summary>
        public SimpleContainer Singleton<TService, TImplementation>(string key_ = null) where TImplementation : TService
        {
            object instance = null;
            _entries.Add(Tuple.Create(typeof(TService), key_, (Func<object>)(() => instance ?? (instance = BuildInstance(typeof(TImplementation))))));
            return this;
        }

        /// <summary>
        /// 要求のたびに新しく生成する型を登録します。
        /// </summary>
        public SimpleContainer PerRequest<TService, TImplementation>(string key_ = null) where TImplementation : TService
        {
            _entries.Add(Tuple.Create(typeof(TService), key_, (Func<object>)(() => BuildInstance(typeof(TImplementation)))));
            return this;
        }

        /// <summary>
        /// 登録されたインスタンスを返します。登録がなければ null を返します。
        /// </summary>
        /// <param name="service_">サービス型（null の場合はキーのみで探す）</param>
        /// <param name="key_">キー</param>
        public object GetInstance(Type service_, string key_)
        {
            var entry = _entries.FirstOrDefault(e => (service_ == null || e.Item1 == service_) && e.Item2 == key_);
            // If no entry matches, this stub returns null even for a Func<T> or IEnumerable<T>
            // service. Caliburn.Micro's container instead builds a factory or the list of
            // registrations.
            return entry?.Item3();
        }

        /// <summary>
        /// サービス型に登録された全てのインスタンスを返します。
        /// </summary>
        public IEnumerable<object> GetAllInstances(Type service_)
        {
            return _entries.Where(e => e.Item1 == service_).Select(e => e.Item3()).ToList();
        }

        /// <summary>
        /// インスタンスの書き込み可能なインターフェース型プロパティに、登録されたインスタンスを設定します。
        /// </summary>
        public void BuildUp(object instance_)
        {
            foreach (var property in instance_.GetType().GetProperties())
            {
                if (!property.CanWrite || !property.PropertyType.IsInterface)
                {
                    continue;
                }
                var value = GetInstance(property.PropertyType, null);
                if (value != null)
                {
                    property.SetValue(instance_, value, null);
                }
            }
        }

        /// <summary>
        /// 引数の最も多いコンストラクタで、引数をコンテナから解決して生成します。
        /// </summary>
        private object BuildInstance(Type type_)
        {
            var constructor = type_.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var args = constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray();
            return constructor.Invoke(args);
        }
    }
}

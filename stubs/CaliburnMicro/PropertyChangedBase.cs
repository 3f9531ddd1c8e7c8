// Stand-in for Caliburn.Micro 3.x (not served here), written from this program's calls only.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro
{
    /// <summary>
    /// プロパティ変更通知の基底クラス（Caliburn.Micro の代替）
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティ変更イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 名前で指定したプロパティの変更を通知します。
        /// </summary>
        /// <param name="propertyName_">プロパティ名（省略時は呼び出し元の名前）</param>
        public void NotifyOfPropertyChange([CallerMemberName] string propertyName_ = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName_));
        }

        /// <summary>
        /// 式（() => Property）で指定したプロパティの変更を通知します。
        /// </summary>
        /// <param name="property_">プロパティを表す式</param>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property_)
        {
            NotifyOfPropertyChange(((MemberExpression)property_.Body).Member.Name);
        }
    }
}

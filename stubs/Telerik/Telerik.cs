// Stand-in for the Telerik controls: they hold the state the app sets; nothing is drawn or animated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Telerik.Windows.Controls
{
    public class RadPhoneApplicationFrame : PhoneApplicationFrame
    {
    }

    public enum AnimationFillBehavior
    {
        HoldEnd,
        Stop
    }

    public class RadAnimation
    {
        public AnimationFillBehavior FillBehavior { get; set; }

        public Duration Duration { get; set; }

        public RadAnimation CreateOpposite()
        {
            // Returns a shallow copy with the same fill behavior and duration, whereas Telerik's
            // CreateOpposite builds the reverse animation.
            return (RadAnimation)this.MemberwiseClone();
        }
    }

    public class RadFadeAnimation : RadAnimation
    {
    }

    public class RadWindow : ContentControl
    {
        /// <summary>
        /// In this stub IsOpen is a plain flag that opens or closes nothing, whereas setting it on
        /// Telerik's RadWindow shows or hides the window.
        /// </summary>
        public bool IsOpen { get; set; }

        public RadAnimation OpenAnimation { get; set; }

        public RadAnimation CloseAnimation { get; set; }

        public Size WindowSize { get; set; }
    }

    public class RadBusyIndicator : FrameworkElement
    {
        public bool IsRunning { get; set; }
    }

    // A list of items shown by DisplayMemberPath; setting SelectedItem raises SelectionChanged.
    public class RadJumpList : FrameworkElement
    {
        object selectedItem;

        public IEnumerable ItemsSource { get; set; }

        public string DisplayMemberPath { get; set; }

        /// <summary>
        /// Adding a descriptor here only stores it and groups nothing, whereas Telerik's jump list
        /// regroups its items.
        /// </summary>
        public IList GroupDescriptors { get; } = new List<object>();

        public object SelectedItem
        {
            get => this.selectedItem;
            set
            {
                if (value == this.selectedItem) return;
                this.selectedItem = value;
                this.SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedValue => this.SelectedItem;

        public event SelectionChangedEventHandler SelectionChanged;
    }
}

namespace Telerik.Windows.Controls.GaugeView
{
    public class RadialGaugeRange : FrameworkElement
    {
        public double MinAngle { get; set; }

        public double MaxAngle { get; set; }
    }

    public class GaugeIndicator : FrameworkElement
    {
        public double Value { get; set; }

        public bool IsAnimated { get; set; }
    }
}

namespace Telerik.Windows.Data
{
    public class GenericGroupDescriptor<TElement, TKey>
    {
        public GenericGroupDescriptor(Func<TElement, TKey> keySelector)
        {
            this.KeySelector = keySelector;
        }

        public Func<TElement, TKey> KeySelector { get; }
    }
}
